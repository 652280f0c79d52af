/*
 * Holds an action read from JSON with a required PulseActions list, and returns changed copies
 * instead of changing itself. CopyWithChangedOption walks the selections in order, asks each to
 * change an option, and takes the first replacement it gets. It then builds a new selection list
 * with that slot swapped and wraps it in a new Action that keeps the other fields. FindConstant
 * checks the action's own constants before the selections, while FindParameter searches only the
 * selections; both return the first hit.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Newtonsoft.Json;

namespace Core.Abcde.Models.Actions
{
    public class Action : Complex
    {
        [JsonProperty(PropertyName = "PulseActions", Required = Required.Always)]
        public readonly IReadOnlyCollection<string> PulseActions;
        
        private Action(
            IReadOnlyCollection<string> pulseActions,
            string id,
            string name,
            IReadOnlyCollection<Selection> selections,
            IReadOnlyCollection<Constant> constants) : base(
                id, name, selections, constants)
        {
            PulseActions = pulseActions;
        }

        private Action() {}

        /// <summary>
        /// PulseActions, Id, Name and Constants are passed on as the same references, so only the
        /// selection collection differs in the copy.
        /// </summary>
        private Action CopyWith(IReadOnlyCollection<Selection> selections) =>
            new Action(PulseActions, Id, Name, selections, Constants);

        public Res<Action> CopyWithChangedOption(string selectionId, string optionId)
        {
            if (Selections == null)
                return $"[ABCDE] Can't selection ${optionId} on ${selectionId}, no selections on {Id}";

            for (var i = 0; i < Selections.Count; i++)
            {
                // An error from any selection ends the whole call at once, even if a later
                // selection would have matched; a None result lets the loop try the next
                // selection.
                if (Selections.ElementAt(i).CopyWithChangedOption(selectionId, optionId)
                    .IsErr(out var err, out var selectionOpt))
                    return err;
                if (selectionOpt.IsSome(out var selection))
                {
                    // Copying the list and replacing index i leaves the original Selections
                    // untouched and keeps their order, e.g. a match at i = 1 of three gives [s0,
                    // new s1, s2].
                    var newSelections = new List<Selection>(Selections);
                    newSelections.RemoveAt(i);
                    newSelections.Insert(i, selection);
                    return CopyWith(newSelections);
                }
            }

            // Reached when no selection returns a replacement, including when Selections is empty.
            return $"[ABCDE] Failed to set selection with id: {selectionId}, to option with id: {optionId} on action with id: {Id}, no such selection found!";
        }

        public override Opt<Constant> FindConstant(string id)
        {
            // Constants are keyed as "Action.Parameter", e.g. Action "move" with Parameter "speed"
            // matches id "move.speed"; an own constant shadows a same-keyed one inside a
            // selection.
            if (Constants != null)
                foreach (var constant in Constants.Where(constant => $"{constant.Action}.{constant.Parameter}" == id))
                    return constant;

            if (Selections != null)
                foreach (var selection in Selections)
                {
                    if (selection.FindConstant(id).IsSome(out var constant))
                        return constant;
                }

            return Opt<Constant>.None();
        }

        public override Opt<Selection> FindParameter(string id)
        {
            if (Selections == null)
                return Opt<Selection>.None();

            foreach (var selection in Selections)
                if (selection.FindParameter(id).IsSome(out var found))
                    return found;

            return Opt<Selection>.None();
        }
    }
}
