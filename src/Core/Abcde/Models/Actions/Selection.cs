/*
 * A selection node whose child selections act as its options, one of which is chosen by
 * SelectedOptionId. Constant lookups follow only the chosen child, while FindParameter searches
 * all children. Changes are made by copying: CopyWithChangedOption either changes this node's
 * choice or rebuilds the chosen child's branch, leaving the original tree untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Abcde.Models.Actions
{
    public class Selection : Complex
    {
        [JsonProperty("Dropdown", Required = Required.Default)]
        public readonly bool Dropdown;

        [JsonIgnore]
        private string _selectedOptionId;
        [JsonIgnore]
        public string SelectedOptionId => _selectedOptionId ?? (_selectedOptionId = Selections.First().Id);

        private Selection() { }

        public Selection(
            bool dropdown,
            string selectedOptionId,
            string id,
            string name,
            IReadOnlyCollection<Selection> selections,
            IReadOnlyCollection<Constant> constants
        ) : base(
            id,
            name,
            selections,
            constants
        ) {
            Dropdown = dropdown;
            _selectedOptionId = selectedOptionId;
        }

        /// <summary>
        /// Null arguments keep the current values; the raw field is passed, so an unset choice
        /// stays unset and still defaults lazily in the copy.
        /// </summary>
        private Selection CopyWith(
            string selectedOptionId = null,
            IReadOnlyCollection<Selection> selections = null
        ) {
            return new Selection(
                Dropdown,
                selectedOptionId ?? _selectedOptionId,
                Id,
                Name,
                selections ?? Selections,
                Constants
            );
        }

        public Res<Opt<Selection>> CopyWithChangedOption(string selectionId, string optionId) {
            // A node without children never matches, even when its Id equals selectionId.
            if (Selections == null) {
                return Opt<Selection>.None();
            }

            if (Id == selectionId) {
                // The new option must be one of this node's children, otherwise an error message
                // is returned.
                if (Selections.FirstOrDefault(innerSelection => innerSelection.Id == optionId) == null) {
                    return $"[ABCDE] Found inner selection with id: ${selectionId}, but it does not have option with id: {optionId}";
                }

                return Opt<Selection>.Some(CopyWith(optionId, Selections));
            }

            // Only the chosen child is searched, so a selection under an unchosen option cannot be
            // changed through this node.
            var selectedInnerOption = Selections.FirstOrDefault(selection => selection.Id == SelectedOptionId);

            if (selectedInnerOption == null) {
                return $"[ABCDE] Failed to change option id for selection {Id}, no option selected";
            }

            if (selectedInnerOption.CopyWithChangedOption(selectionId, optionId).IsErr(out var exception, out var inside)) {
                return exception;
            }
            if (inside.IsSome(out var someInside)) {
                var someInsideIncapsulated = new List<Selection>(Selections);
                for (var i = 0; i < Selections.Count; i++) {
                    if (Selections.ElementAt(i).Id == SelectedOptionId) {
                        someInsideIncapsulated.RemoveAt(i);
                        someInsideIncapsulated.Insert(i, someInside);
                        break;
                    }
                }

                return Opt<Selection>.Some(CopyWith(null, someInsideIncapsulated));
            }

            return Opt<Selection>.None();
        }

        /// <summary>
        /// Own constants win; after that only the chosen child is searched, and a chosen id with no
        /// matching child is logged and gives None.
        /// </summary>
        public override Opt<Constant> FindConstant(string id) {
            if (Constants != null) {
                foreach (var constant in Constants.Where(constant => constant.Action + "." + constant.Parameter == id)) {
                    return constant;
                }
            }

            if (Selections != null) {
                var selected = Selections.FirstOrDefault(s => s.Id == SelectedOptionId);
                if (selected == null) {
                    Debug.LogError(
                        $"[ABCDE] Parameter was not found in constants, and no options selected!");
                    return Opt<Constant>.None();
                }

                return selected.FindConstant(id);
            }

            return Opt<Constant>.None();
        }

        /// <summary>
        /// Matches this node itself first, then every child depth first, whether chosen or not.
        /// </summary>
        public override Opt<Selection> FindParameter(string id) {
            if (Id == id) {
                return this;
            }

            if (Selections == null) {
                return Opt<Selection>.None();
            }

            foreach (var innerSelection in Selections) {
                if (innerSelection.FindParameter(id).IsSome(out var innerStructured)) {
                    return innerStructured;
                }
            }

            return Opt<Selection>.None();
        }
    }
}
