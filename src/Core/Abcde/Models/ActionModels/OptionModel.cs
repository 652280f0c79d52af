/*
 * Represents one option of a selection; an option carries its own constants and may open further
 * selections. It is changed only by copying: CopyWithChangedSelection rebuilds the option around a
 * changed child, and the lookups search own constants before nested selections.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Models.Actions;
using Core.Common;
using Newtonsoft.Json;

namespace Core.Abcde.Models.ActionModels
{
    public class OptionModel
    {
        [JsonProperty("Id")]
        public readonly string Id;
        [JsonProperty("Name")]
        public readonly string Name;

        [JsonProperty("Constants")]
        public readonly IReadOnlyCollection<ConstantModel> Constants = new List<ConstantModel>();
        [JsonProperty("Selections")]
        public readonly IReadOnlyCollection<SelectionModel> Selections = new List<SelectionModel>();

        private OptionModel() { }

        /// <summary>
        /// Used only by CopyWith; the given collections are stored as they are.
        /// </summary>
        private OptionModel(
            string id,
            string name,
            IReadOnlyCollection<ConstantModel> constants,
            IReadOnlyCollection<SelectionModel> selections
        ) {
            Id = id;
            Name = name;
            Constants = constants;
            Selections = selections;
        }

        private OptionModel CopyWith(
            IReadOnlyCollection<SelectionModel> selections = null
        ) {
            return new OptionModel(Id, Name, Constants, selections ?? Selections);
        }

        /// <summary>
        /// Tries each child selection in order; an error stops the search and is returned, and the
        /// first child that reports a change is swapped into a copied list. Its slot is found by
        /// comparing Ids, so with duplicate Ids the first selection with that Id is replaced. None
        /// means the selection id lies outside this option.
        /// </summary>
        public Res<Opt<OptionModel>> CopyWithChangedSelection(string selectionId, string optionId) {
            foreach (var selection in Selections) {
                if (selection.CopyWithChangedOption(selectionId, optionId).IsErr(out var exception, out var inside)) {
                    return exception;
                }
                if (inside.IsSome(out var someInside)) {
                    var someInsideIncapsulated = new List<SelectionModel>(Selections);
                    for (var i = 0; i < Selections.Count; i++) {
                        if (Selections.ElementAt(i).Id == someInside.Id) {
                            someInsideIncapsulated.RemoveAt(i);
                            someInsideIncapsulated.Insert(i, someInside);
                            break;
                        }
                    }

                    return Opt<OptionModel>.Some(CopyWith(someInsideIncapsulated));
                }
            }

            return Opt<OptionModel>.None();
        }

        /// <summary>
        /// Own constants are matched on Action + "." + Parameter before the selections are searched
        /// in order; the first hit wins.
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

        /// <summary>
        /// The option's own Id is never compared; only nested selections can match.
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
    }
}
