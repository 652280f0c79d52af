/*
 * Turns an action's ordered selections into one linked graph of selections and options, then walks
 * that graph by option ids. FromActionModel converts each selection recursively through
 * FromSelectionModel and FromOptionModel. It then chains them with AddTail, so every option that
 * ends a path in one selection leads on to the next selection in the list. Trace starts at the
 * first selection and follows one option id per step to the selection that option leads to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common;

namespace Core.Abcde.UniversalPanel
{
    public class ActionLinearModel
    {
		public SelectionLinearModel Selection;

        public static ActionLinearModel FromActionModel(Models.ActionModels.ActionModel actionWithSelection)
        {
            var selections = actionWithSelection.Selections
                .Select(SelectionLinearModel.FromSelectionModel)
                .ToList();
            var linearModel = new ActionLinearModel();
            if (selections.Count == 0)
            {
                throw new Exception("Action has no selection");
            }

            var root = selections.First();
            linearModel.Selection = root;
            // AddTail is called on the previously appended selection, which by then hangs off
            // every leaf of the earlier ones, so selection i+1 is reachable after any path through
            // selection i. Every selection except the last must have options, or AddTail throws.
            for (var i = 1; i < actionWithSelection.Selections.Count; i++)
            {
                var selection = selections[i];
                root.AddTail(selection);
                root = selection;
            }

            return linearModel;
        }
        
        /// <summary>
        /// Ids are consumed front to back, each matched against the current selection's options; an
        /// empty list returns the first selection. An id with no matching option makes First throw,
        /// and every chosen option, the last included, must lead to a selection.
        /// </summary>
        public SelectionLinearModel Trace(List<string> stateSelectedOptionsIds)
        {
            var current = Selection;
            // Copied so the RemoveAt calls below do not change the caller's list.
            var reversedStateSelectedOptionsIds = new List<string>(stateSelectedOptionsIds);
            while (reversedStateSelectedOptionsIds.Count > 0)
            {
                var nextOptionId = reversedStateSelectedOptionsIds.First();
                reversedStateSelectedOptionsIds.RemoveAt(0);
                if (!current.Options.IsSome(out var options))
                {
                    throw new Exception("Can't trace selection without options");
                }

                var selectedOption = options.First(o => o.Id == nextOptionId);
                if (!selectedOption.Selection.IsSome(out var selection))
                {
                    throw new Exception("Can't trace selection without selection");
                }

                current = selection;
            }

            return current;
        }
    }

    public class OptionLinearModel
    {
        public Common.Opt<SelectionLinearModel> Selection;
        public string Id;

        public static OptionLinearModel FromOptionModel(Models.ActionModels.OptionModel model)
        {
            var lightweightSelections = new OptionLinearModel
            {
                Id = model.Id
            };

            // Null or empty gives None; several follow-up selections are chained with AddTail the
            // same way FromActionModel chains an action's selections.
            if (model.Selections.IsNullOrEmpty())
            {
                lightweightSelections.Selection = Common.Opt<SelectionLinearModel>.None();
            }
            else if (model.Selections.Count == 1)
            {
                lightweightSelections.Selection = SelectionLinearModel.FromSelectionModel(model.Selections.First());
            }
            else
            {
                var root = SelectionLinearModel.FromSelectionModel(model.Selections.First());
                lightweightSelections.Selection = root;
                for (var i = 1; i < model.Selections.Count; i++)
                {
                    var selection = SelectionLinearModel.FromSelectionModel(model.Selections.ElementAt(i));
                    root.AddTail(selection);
                    root = selection;
                }
            }

            return lightweightSelections;
        }
    }

    public class SelectionLinearModel
    {
        public Common.Opt<List<OptionLinearModel>> Options;
        public string Id;

        public static SelectionLinearModel FromSelectionModel(Models.ActionModels.SelectionModel selection)
        {
            // Converts the whole subtree recursively; null or empty options become None, which
            // AddTail rejects.
            var lightweightSelection = new SelectionLinearModel
            {
                Id = selection.Id,
                Options = selection.Options.IsNullOrEmpty()
                    ? Common.Opt<List<OptionLinearModel>>.None()
                    : Common.Opt<List<OptionLinearModel>>.Some(selection.Options
                        .Select(OptionLinearModel.FromOptionModel).ToList())
            };

            return lightweightSelection;
        }

        /// <summary>
        /// Sends the tail down to every leaf beneath this selection. Child selections are
        /// de-duplicated by instance so a selection shared by several options gets the tail only once,
        /// and options with no follow-up selection point straight at the tail.
        /// </summary>
        public void AddTail(SelectionLinearModel tail)
        {
            if (!Options.IsSome(out var options))
            {
                throw new Exception("Can't add tail to selection without options");
            }

            var optionsWithSelections = new List<SelectionLinearModel>();
            foreach (var option in options)
            {
                if (option.Selection.IsSome(out var selection) &&
                    optionsWithSelections.Any(s => ReferenceEquals(s, selection)) == false)
                {
                    optionsWithSelections.Add(selection);
                }
            }

            // Child selections are collected before any empty option is pointed at the tail, so
            // the tail itself is never recursed into at this level.
            foreach (var optionWithSelection in optionsWithSelections)
            {
                optionWithSelection.AddTail(tail);
            }

            // All options filled here share the one tail instance, so a later AddTail on the tail
            // reaches every one of these paths at once.
            foreach (var option in options.Where(o => o.Selection.IsNone()).ToList())
            {
                option.Selection = tail;
            }
        }
    }
}
