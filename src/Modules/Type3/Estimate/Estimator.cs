/*
 * Builds the ordering model for a checklist and tracks progress through it. The constructor parses
 * check-table rows into Groups and Actions, then builds the Node tree from the groups' order
 * rules. Performing an action, either by id or by a state update, records it in ActionsHistory. It
 * then recomputes CurrentRequiredActions, then CurrentPossibleActions, and calls the controller's
 * mode processor PostProcess. Required actions come from the last performed action's group while
 * that group stays incomplete, and otherwise from the first incomplete groups in the tree.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Common;
using Modules.Type3.Estimate.CriticalMistakeHandlers;
using UnityEngine;

namespace Modules.Type3.Estimate
{
    public class Estimator
    {
        public readonly List<Group> Groups;
        public readonly Node TreeRootNode;
        /// <summary>
        /// Every performed action, in order; the last entry decides which group stays current.
        /// </summary>
        public readonly List<Action> ActionsHistory = new List<Action>();
        public List<Action> CurrentRequiredActions { get; private set; } = new List<Action>();
        public List<Action> CurrentPossibleActions { get; private set; } = new List<Action>();
        private readonly Type3Controller _controller;

        public Estimator(IEnumerable<CheckTableItem> checkTable, IReadOnlyDictionary<string, string> globalStates, Type3Controller controller)
        {
            _controller = controller;
            
            Groups = new List<Group>();
            ParseCheckTable(checkTable, globalStates);
            TreeRootNode = Node.Generate(in Groups);
        }

        /// <summary>
        /// Collects, across all groups, the actions whose AssociatedFreeActionsIds contain the free
        /// action's id. The result is an empty list when none do.
        /// </summary>
        public List<Action> GetAssociatedAction(FreeAction action)
        {
            return Groups.SelectMany(g => g.AllActions.Where(a => a.AssociatedFreeActionsIds.Contains(action.IdAction)).Select(a => a)).ToList();
        }

        /// <summary>
        /// A row without triggers opens a new group, and every row with triggers becomes an action
        /// of the most recent group, so table order defines membership.
        /// </summary>
        private void ParseCheckTable(IEnumerable<CheckTableItem> checkTable, IReadOnlyDictionary<string, string> globalStates)
        {
            Group lastGroup = null;
            checkTable.ForEach(item =>
            {
                if (item.Triggers == null || item.Triggers.Length == 0)
                {
                    // Unordered actions of the previous group get their order numbers when the
                    // next group starts. The last group in the table is handled after the
                    // loop.
                    lastGroup?.FormatActionsWithNoOrder();
                    lastGroup = new Group(in item);
                    Groups.Add(lastGroup);
                }
                else
                {
                    var action = new Action(in item, globalStates, _controller);
                    lastGroup.AddAction(action);
                }
            });
            lastGroup?.FormatActionsWithNoOrder();
        }

        /// <summary>
        /// One id may match actions in several groups, and PerformActions picks among them. Nothing
        /// happens when none match.
        /// </summary>
        public void TryPerformActionById(int id)
        {
            var foundActions = Groups.SelectMany(g => g.FindActionsById(id)).Where(result => result != null).ToList();
            PerformActions(foundActions);
        }

        public void TryPerformActionByStateUpdate(IReadOnlyDictionary<string, string> updatedStates)
        {
            var foundActions = Groups.SelectMany(g => g.FindActionsByStates(updatedStates)).ToList();
            // An update that matches zero actions, or several, is ambiguous, so nothing is
            // performed.
            if (foundActions.Count != 1)
                return;
            PerformActions(foundActions);
        }

        /// <summary>
        /// Returns true only when the update matches a current required action whose handler
        /// reports no mistake. CheckMistake also sets that handler's mistake flags as a side
        /// effect.
        /// </summary>
        public bool CheckIfStateUpdateLeadsToMistake(IReadOnlyDictionary<string, string> updatedStates)
        {
            var requiredAction = CurrentRequiredActions.FirstOrDefault(a => a.MatchStates(updatedStates));

            if (requiredAction == null)
            {
                // The update matches no required action, so every action it does match is flagged
                // as done out of order for the report.
                var errorActions = Groups.SelectMany(g => g.AllActions).Where(a => a.MatchStates(updatedStates))
                    .ToList();
                if (errorActions.Count > 0)
                    errorActions.ForEach(a => a.PerformedInWrongOrderOverrideInSelfcheckMode = true);
                
                return false;
            }

            if (requiredAction.MistakeHandler.CheckMistake(updatedStates))
                return false;
            
            return true;
        }

        private void PerformActions(List<Action> foundActions, bool? mistakeOverride = null)
        {
            if (!foundActions.Any())
                return;
            Action actionToPerform = null;
            if (foundActions.Count == 1)
                actionToPerform = foundActions.FirstOrDefault();
            // Preference among several matches: one that is currently required, then the first not
            // yet performed, then simply the first.
            if (foundActions.Count > 1)
                actionToPerform = foundActions.FirstOrDefault(action => CurrentRequiredActions.Contains(action)) ?? foundActions.FirstOrDefault(action => !action.Performed) ?? foundActions.FirstOrDefault();
            if (actionToPerform == null)
            {
                Debug.LogError("Action to perform was not found");
                return;
            }
                
            // Perform receives the required list as it stood before this action; both lists are
            // recomputed only afterwards.
            actionToPerform.Perform(CurrentRequiredActions, mistakeOverride);
            ActionsHistory.Add(actionToPerform);
            UpdateCurrentActions();
        }

        public void UpdateCurrentActions()
        {
            // Order matters: the possible list is copied from the freshly computed required list.
            UpdateCurrentRequiredActions();
            UpdateCurrentPossibleActions();
            
            _controller.modeProcessor.PostProcess();
        }

        private void UpdateCurrentRequiredActions()
        {
            // Tree-based candidates, used at the start and whenever the last action's group is
            // finished.
            var actions = TreeRootNode.GetFirstIncompleteGroups()
                .SelectMany(g => g.GetIncompleteActionsWithMinInGroupOrder()).ToList();
            if (ActionsHistory.Count == 0)
            {
                CurrentRequiredActions = actions;
                return;
            }
            
            var currentAction = ActionsHistory.Last();
            var group = Groups.First(g => g.AllActions.Contains(currentAction));
            // Stays inside the last action's group while it is incomplete: with orders 0, 1, 1, 2,
            // performing the order-0 action makes the two order-1 actions required.
            CurrentRequiredActions = group.Incomplete
                ? group.GetIncompleteActionsWithMinInGroupOrder()
                : actions;
        }

        private void UpdateCurrentPossibleActions()
        {
            CurrentPossibleActions = new List<Action>(CurrentRequiredActions);
            
            if (!ActionsHistory.Any())
                return;
            
            var lastPerformedAction = ActionsHistory.Last();
            var group = Groups.First(g => g.AllActions.Contains(lastPerformedAction));
            // Optional actions that share the last action's order stay available, even ones
            // already performed.
            var otherOptionalActionsInTheSameGroupOrder = group.AllActions.Where(a => a.InGroupOrder == lastPerformedAction.InGroupOrder && !a.Required);
            CurrentPossibleActions.AddRange(otherOptionalActionsInTheSameGroupOrder);
        }
    }
}
