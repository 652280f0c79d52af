/*
 * Holds one checklist group's actions in table order, together with the order rules that
 * Node.Generate reads. Within the group, actions are ordered by InGroupOrder. The group is
 * incomplete while any action is, and its lowest-order incomplete actions form its next step.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Common;

namespace Modules.Type3.Estimate
{
    public class Group
    {
        public readonly string Name;
        public readonly string[] OrderRules;
        public IEnumerable<Action> RequiredActions => _actions.Where(a => a.Required);

        public bool Incomplete => _actions.Any(a => a.Incomplete);
        public IEnumerable<Action> AllActions => _actions;
        private readonly List<Action> _actions = new List<Action>();

        public Group(in CheckTableItem source)
        {
            OrderRules = source.OrderRules;
            Name = source.Name;
        }

        public void FormatActionsWithNoOrder()
        {
            // Actions with no order, marked by int.MaxValue, get one past the highest defined
            // order, or 0 when none is defined: orders 0, 1, Max, Max become 0, 1, 2, 2.
            List<Action> actionsWithOrderDefined = AllActions.Where(a => a.InGroupOrder != int.MaxValue).ToList();
            int maxDefinedOrder = actionsWithOrderDefined.Any() ? actionsWithOrderDefined.Max(a => a.InGroupOrder) : -1;

            AllActions.Where(a => a.InGroupOrder == int.MaxValue).ForEach(a => a.InGroupOrder = maxDefinedOrder + 1);
        }

        public void AddAction(Action action)
        {
            _actions.Add(action);
        }

        public IEnumerable<Action> FindActionsById(int actionId)
        {
            return _actions.Where(a => a.MatchActionId(actionId)).ToList();
        }

        public IEnumerable<Action> FindActionsByStates(IReadOnlyDictionary<string, string> updatedStates)
        {
            return _actions.Where(a => a.MatchStates(updatedStates)).ToList();
        }

        public List<Action> GetIncompleteActionsWithMinInGroupOrder()
        {
            // The early return keeps Min from throwing on an empty sequence.
            if (!Incomplete)
                return new List<Action>();

            var incompleteActions = AllActions.Where(a => a.Incomplete).ToList();
            var minInGroupOrder = incompleteActions.Min(a => a.InGroupOrder);
            return incompleteActions.Where(a => a.InGroupOrder == minInGroupOrder).ToList();
        }
    }
}
