/*
 * Holds one action as loaded from JSON: its constants plus a tree in which each selection has
 * options and each option can hold further selections. Constant lookups search the action's own
 * constants first and then descend through the selections, comparing each id with Action + "." +
 * Parameter. Changing an option never alters this model: CopyWithChangedOption asks each selection
 * for a changed copy and builds a new ActionModel around it, sharing every other field. The report
 * methods walk ParameterMatcher trees, or the selections alone, depth first and number each
 * emitted line through a shared ref subIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Models.Grades;
using Core.Common;
using Core.Physiology.Internal.Report;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Abcde.Models.ActionModels
{
    public class ActionModel
    {
        [JsonProperty("Id")]
        public readonly string Id;
        [JsonProperty("Name")]
        public readonly string Name;

        [JsonProperty("PulseActions")]
        public IReadOnlyCollection<string> PulseActions { get; private set; } = new List<string>();

        [JsonProperty("Selections")]
        public readonly IReadOnlyCollection<SelectionModel> Selections = new List<SelectionModel>();
        [JsonProperty("Constants")]
        public readonly IReadOnlyCollection<ConstantModel> Constants = new List<ConstantModel>();

        private ActionModel() { }

        /// <summary>
        /// Called only from CopyWith, which stores the given collections as they are, so a copy
        /// shares them with the model it came from.
        /// </summary>
        private ActionModel(
            IReadOnlyCollection<string> pulseActions,
            string id,
            string name,
            IReadOnlyCollection<SelectionModel> selections,
            IReadOnlyCollection<ConstantModel> constants
        ) {
            PulseActions = pulseActions;
            Id = id;
            Name = name;
            Selections = selections;
            Constants = constants;
        }

        /// <summary>
        /// Returns the first own constant whose Action and Parameter joined by a dot equal id, e.g.
        /// Action "a" and Parameter "b" match "a.b"; only when none match are the selections asked,
        /// in order, and the first hit wins.
        /// </summary>
        public Opt<ConstantModel> FindConstant(string id) {
            if (Constants != null) {
                foreach (var constant in Constants.Where(constant => constant.Action + "." + constant.Parameter == id)) {
                    return constant;
                }
            }

            if (Selections != null) {
                foreach (var selection in Selections) {
                    if (selection.FindConstant(id).IsSome(out var inner)) {
                        return inner;
                    }
                }
            }

            return Opt<ConstantModel>.None();
        }

        public Opt<string> FindConstantSelectionValue(string id) {
            if (FindConstant(id).IsSome(out var constant) == false) {
                return Opt<string>.None();
            }

            // Type is Selection only when Text is set and Number is null, so a unit number with
            // the same id is rejected and logged here.
            if (constant.Type != ConstantModel.Types.Selection) {
                Debug.LogError($"[ABCDE] Found parameter (with id: {id}), but it's not of the type number!");
                return Opt<string>.None();
            }

            return constant.Text;
        }

        public Opt<(double, string)> FindConstantUnitNumberValue(string id) {
            if (FindConstant(id).IsSome(out var constant) == false) {
                return Opt<(double, string)>.None();
            }

            // A type mismatch here returns None without logging; UnitNumber means both Number and
            // Text are set, so Number.Value has a value.
            if (constant.Type != ConstantModel.Types.UnitNumber) {
                return Opt<(double, string)>.None();
            }

            return (constant.Number.Value, constant.Text);

        }

        public Opt<double> FindConstantNumberValue(string id) {
            if (FindConstant(id).IsSome(out var constant) == false) {
                return Opt<double>.None();
            }

            // Type Number only means Text is null, so this relies on the found constant having
            // Number set.
            if (constant.Type != ConstantModel.Types.Number) {
                Debug.LogError($"[ABCDE] Found parameter (with id: {id}), but it's not of the type number!");
                return Opt<double>.None();
            }

            return constant.Number.Value;
        }

        private ActionModel CopyWith(IReadOnlyCollection<SelectionModel> selections) {
            return new ActionModel(
                PulseActions,
                Id,
                Name,
                selections,
                Constants);
        }

        /// <summary>
        /// Returns a new action in which the selection with selectionId has optionId selected, or
        /// an error message. Selections are tried in order: an error stops the search, None means
        /// the id lies outside that selection, and the first Some goes to the same index in a
        /// copied list so the order is kept.
        /// </summary>
        public Res<ActionModel> CopyWithChangedOption(string selectionId, string optionId) {
            if (Selections == null) {
                return $"[ABCDE] Can't selection ${optionId} on ${selectionId}, no selections on {Id}";
            }

            for (var i = 0; i < Selections.Count; i++) {
                if (Selections.ElementAt(i).CopyWithChangedOption(selectionId, optionId).IsErr(out var exception, out var inside)) {
                    return exception;
                }
                if (inside.IsSome(out var someInside)) {
                    var someInsideIncapsulated = new List<SelectionModel>(Selections);
                    someInsideIncapsulated.RemoveAt(i);
                    someInsideIncapsulated.Insert(i, someInside);
                    return CopyWith(someInsideIncapsulated);
                }
            }

            return
                $"[ABCDE] Failed to set selection with id: {selectionId}, to option with id: {optionId} on action with id: {Id}, no such selection found!";
        }

        /// <summary>
        /// Searches the selections depth first and returns the first nested match; the action's own
        /// Id is never compared.
        /// </summary>
        public Opt<SelectionModel> FindParameterStructured(string id) {
            if (Selections == null) {
                return Opt<SelectionModel>.None();
            }

            foreach (var innerSelection in Selections) {
                if (innerSelection.FindParameterStructured(id).IsSome(out var innerStructured)) {
                    return innerStructured;
                }
            }

            return Opt<SelectionModel>.None();
        }

        /// <summary>
        /// Each description is followed by a newline, so two selections give two lines plus a
        /// trailing newline, and no selections give an empty string.
        /// </summary>
        public string ParametersDescriptionPretty() {
            return Selections.Aggregate("", (current, selection) => current + selection.DescriptionPretty() + "\n");
        }


        public delegate void ReportParameterForCompleteActionHandler(int[] indices, string text, string percentage, Color color, ReportAttributeLineViewController.DetailIconType icon);

        /// <summary>
        /// Emits one line per matcher, then recurses with the matcher appended to a copy of path,
        /// so siblings never see each other's path. subIndex is used and then incremented for every
        /// line and is passed by ref, so numbering runs on through the whole tree in depth-first
        /// order.
        /// </summary>
        public void ReportParameterForCompleteAction(
            List<ParameterMatcher> matchers,
            List<ParameterMatcher> path,
            int index,
            ref int subIndex,
            ReportParameterForCompleteActionHandler handler
        ) {
            foreach (var matcher in matchers) {
                var selections = Selections;
                var equalPath = true;
                // Walks from the top-level selections down to this matcher's level; First throws
                // if a path id has no match. Options are compared by reference, and one path
                // option that differs from its selection's SelectedOrFirstOption marks every line
                // below it as a mismatch: a path expecting o1 of A while A holds o0 gives B a
                // cross even if B matches.
                foreach (var pathMatcher in path) {
                    var pathSelection = selections.First(s => s.Id == pathMatcher.Id);
                    var option = pathSelection.Options.First(o => o.Id == pathMatcher.SelectedOptionId);
                    selections = option.Selections;
                    if (equalPath && option != pathSelection.SelectedOrFirstOption) {
                        equalPath = false;
                    }
                }

                var selection = selections.First(p => p.Id == matcher.Id);
                if (equalPath && selection.SelectedOrFirstOption.Id != matcher.SelectedOptionId) {
                    equalPath = false;
                }

                var selectionQuestionText = selection.Name;
                var selectionResponseText = selection.SelectedOrFirstOption.Name;
                string text;
                // On a match only question and current answer are shown; on a mismatch the
                // expected option is appended in blue, and the current answer is kept only when
                // WasActuallySelected is true.
                if (equalPath) {
                    text = $"{selectionQuestionText}: {selectionResponseText}";
                } else {
                    var selectedOption = $"<color=#0000FF>{selection.Options.First(s => s.Id == matcher.SelectedOptionId).Name}</color>";
                    if (selection.WasActuallySelected) {
                        text = $"{selectionQuestionText}: {selectionResponseText}. {selectedOption}";
                    } else {
                        text = $"{selectionQuestionText}. {selectedOption}";
                    }
                }
                var color = ReportEntryViewController.GetColor(equalPath);
                var icon =
                    equalPath
                        ? ReportAttributeLineViewController.DetailIconType.Checkmark
                        : ReportAttributeLineViewController.DetailIconType.Cross;

                handler(new[] { index, subIndex++ }, text, matcher.GetFormatedPercentage(equalPath), color, icon);

                var newPath = new List<ParameterMatcher>(path);
                newPath.Add(matcher);
                // A matcher without nested matchers ends its branch, as in the incomplete-action report.
                if (matcher.SelectedOptionMatchers != null)
                    ReportParameterForCompleteAction(matcher.SelectedOptionMatchers, newPath, index, ref subIndex, handler);
            }
        }

        public delegate void ReportParameterForIncompleteActionHandler(int[] indices, string text);

        /// <summary>
        /// Same walk as the complete-action report but without comparing with current choices; each
        /// line names the matcher's expected option. A matcher id missing at its level throws an
        /// exception naming the action, while missing path or option ids throw from First.
        /// </summary>
        public void ReportParameterForIncompleteAction(
            List<ParameterMatcher> matchers,
            List<ParameterMatcher> path,
            int index,
            ref int subIndex,
            ReportParameterForIncompleteActionHandler handler
        ) {
            foreach (var matcher in matchers) {
                var selections = Selections;
                foreach (var pathMatcher in path) {
                    selections = selections.First(s => s.Id == pathMatcher.Id).Options.First(o => o.Id == pathMatcher.SelectedOptionId).Selections;
                }

                var selection = selections.FirstOrDefault(p => p.Id == matcher.Id);
                if (selection == null) {
                    throw new Exception("Selection with id: " + matcher.Id + " not found in " + Name);
                }

                var selectedOption = selection.Options.First(o => o.Id == matcher.SelectedOptionId).Name;

                handler(new[] { index, subIndex++ }, $"{selection.Name}: {selectedOption}");

                if (matcher.SelectedOptionMatchers != null) {
                    var newPath = new List<ParameterMatcher>(path);
                    newPath.Add(matcher);
                    ReportParameterForIncompleteAction(matcher.SelectedOptionMatchers, newPath, index, ref subIndex, handler);
                }
            }
        }

        public delegate void ReportParameterForUnnecessaryActionHandler(int[] indices, string text);

        /// <summary>
        /// Lists the current choice of every selection, descending only into each chosen option.
        /// With index 3 and subIndex 0, selections S1 (whose chosen option holds S1a) and S2 give {
        /// 3, 0 } S1, { 3, 1 } S1a, { 3, 2 } S2, leaving subIndex at 3.
        /// </summary>
        public static void ReportParameterForUnnecessaryAction(
            IReadOnlyCollection<SelectionModel> selections,
            int index,
            ref int subIndex,
            ReportParameterForUnnecessaryActionHandler handler
        ) {
            foreach (var selection in selections) {
                handler(new[] { index, subIndex++ }, $"{selection.Name}: {selection.SelectedOrFirstOption.Name}");
                ReportParameterForUnnecessaryAction(selection.SelectedOrFirstOption.Selections, index, ref subIndex, handler);
            }
        }
    }
}
