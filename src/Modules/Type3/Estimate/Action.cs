/*
 * Builds one estimated step from a check-table item and tracks whether the user has carried it
 * out. The constructor splits the item's triggers into numeric action ids and state pairs, parses
 * the grade and the in-group order, and gets a mistake handler from the factory. Callers test a
 * step with MatchActionId or MatchStates, then call Perform, which records completion and whether
 * the step was among those currently due, and lets the mistake handler judge the global states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Modules.Type3.Common;
using Modules.Type3.Estimate.CriticalMistakeHandlers;

#pragma warning disable CS8625

namespace Modules.Type3.Estimate
{
    public class Action
    {
        public readonly string Name;
        public readonly string Debriefing;
        public int InGroupOrder;
        public readonly int[] ActionIdTriggers;
        public readonly Dictionary<string, string> StateTriggers;
        public readonly int Grade;
        public readonly string HintText;
        public readonly IReadOnlyCollection<string> AssociatedFreeActionsIds;
        public readonly CriticalMistakeHandler MistakeHandler;

        private readonly IReadOnlyDictionary<string, string> _globalStates;
        /// <summary>
        /// A grade of zero, including a missing or unparsable one, marks the step as not required.
        /// </summary>
        public bool Required => Grade != 0;

        public bool Performed;
        public bool PerformedInOrder;

        public bool PerformedInWrongOrderOverrideInSelfcheckMode;

        /// <summary>
        /// True while the step has not been performed, or while its handler is a select handler
        /// whose last check found a mistake; for other handler kinds only Performed counts.
        /// </summary>
        public bool Incomplete
        {
            get
            {
                return MistakeHandler is CriticalMistakeHandlerSelect
                    {
                        MistakeMadeLastTime: true
                    }
                       || !Performed;
            }
        }

        public Action(in Core.Books.CheckTableItem source, IReadOnlyDictionary<string, string> globalStates, Type3Controller controller)
        {
            _globalStates = globalStates;
            HintText = source.Hint;
            AssociatedFreeActionsIds = source.GetAssociatedFreeActionsIdsForMode(controller.modeProcessor.GetMode());
            Name = source.Name;
            // A non-empty debrief gets a separator prefix so it can be appended straight after
            // other text; null or empty gives an empty string.
            Debriefing = string.IsNullOrEmpty(source.Debrifing) ? "" : " | " + source.Debrifing;

            Grade = int.TryParse(source.Grade, out var parsedGrade) ? parsedGrade : 0;
            // Triggers without '<' must be integers, and any other one throws, so one bad id stops
            // the whole step from being built: "12" becomes 12, while "abc" throws.
            ActionIdTriggers = source.Triggers
                .Where(t => !t.Contains('<'))
                .Select(t => int.TryParse(t, out var parsedResult) ? parsedResult : throw new Exception("Invalid action id " + t)).ToArray();
            // Triggers containing '<' are split into a state name and an expected value; a
            // repeated state name makes ToDictionary throw.
            StateTriggers = source.Triggers
                .Where(t => t.Contains('<'))
                .ToDictionary(t => Util.Get2ValuesFromString(t).Item1, t => Util.Get2ValuesFromString(t).Item2);
            // Only the first order rule is read; a null list or a non-integer first entry gives
            // int.MaxValue, the largest possible order.
            InGroupOrder = source.OrderRules == null 
                ? int.MaxValue 
                : int.TryParse(source.OrderRules[0], out var parsedOrder) 
                    ? parsedOrder
                    : int.MaxValue;
            MistakeHandler = CriticalMistakeHandlerFactory.Create(source.CriticalConditions, Name, controller.Texts);
        }

        public bool MatchActionId(int actionId)
        {
            return ActionIdTriggers.Length != 0 && ActionIdTriggers.Contains(actionId);
        }

        public bool MatchStates(IReadOnlyDictionary<string, string> updatedStates)
        {
            // A step with no state triggers never matches by state, so id-only steps are never
            // matched here.
            if (StateTriggers.Count <= 0)
            {
                return false;
            }

            foreach (var stateTrigger in StateTriggers)
            {
                if (!updatedStates.ContainsKey(stateTrigger.Key))
                {
                    return false;
                }

                // A non-empty expected value must match exactly, so expected "open" fails against
                // "closed"; with an empty expected string, any current value except null passes.
                if ((!string.IsNullOrEmpty(stateTrigger.Value) || string.IsNullOrEmpty(updatedStates[stateTrigger.Key])) && updatedStates[stateTrigger.Key] != stateTrigger.Value)
                {
                    return false;
                }
            }

            return true;
        }

        public void Perform(List<Action> currentActionsToComplete, bool? mistakeOverride = null)
        {
            Performed = true;
            // Order is judged only by membership in the list passed in, so the caller must pass
            // the steps due at this moment.
            PerformedInOrder = currentActionsToComplete.Contains(this);
            // An override sets the mistake result directly; otherwise the handler evaluates the
            // global states captured at construction.
            if (mistakeOverride.HasValue)
            {
                MistakeHandler.SetMistake(mistakeOverride.Value);
            }
            else
            {
                MistakeHandler.CheckMistake(_globalStates);
            }
        }
    }
}
