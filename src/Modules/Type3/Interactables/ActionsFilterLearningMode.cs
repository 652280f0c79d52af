/*
 * Narrows interactable actions to those whose action id matches one of the integer-parsable hint
 * selectors set through UpdateHintSelectors. Before any selectors are set the result is empty, and
 * when no selector parses as an integer every action passes through.
 */
using System.Collections.Generic;
using System.Linq;

namespace Modules.Type3.Interactables
{
    public class ActionsFilterLearningMode : IActionsFilter
    {
        private IReadOnlyCollection<string> _hintSelectors;

        public void UpdateHintSelectors(IReadOnlyCollection<string> hintSelectors)
        {
            _hintSelectors = hintSelectors;
        }

        public List<InteractableAction> Filter(IEnumerable<InteractableAction> actions)
        {
            List<InteractableAction> result = new();

            // Объект ещё не был инициализирован селекторами
            if (_hintSelectors == null)
                return result;

            // Matching compares the original strings, so a parsed selector must be spelled exactly
            // like the action id.
            var actionsIdsSelectors = _hintSelectors
                .Where(selector => int.TryParse(selector, out var _)).ToList();

            if (actionsIdsSelectors.Any())
                return actions.Where(action => actionsIdsSelectors.Contains(action.FreeAction.IdAction)).ToList();

            return actions.ToList();
        }
    }
}
