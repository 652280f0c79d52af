/*
 * Keeps only the actions that are not invokable, that belong to this object's name, and whose
 * condition pairs all match the global state map given through UpdateStates. Each condition string
 * is split by Util.Get2ValuesFromString into a key and a value, and the state stored under that
 * key must equal the value. Until UpdateStates has been called, the result is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Modules.Type3.Common;
using Modules.Type3.Estimate;

namespace Modules.Type3.Interactables
{
    public class ActionsFilterStates : IActionsFilter
    {
        private readonly string _interactableObjectName;
        private IReadOnlyDictionary<string, string> _globalStates;

        public ActionsFilterStates(string interactableObjectName)
        {
            _interactableObjectName = interactableObjectName;
        }

        public void UpdateStates(IReadOnlyDictionary<string, string> globalStates)
        {
            _globalStates = globalStates;
        }

        public List<InteractableAction> Filter(IEnumerable<InteractableAction> actions)
        {
            List<InteractableAction> result = new();

            // Объект ещё не был инициализирован всеми состояниями
            if (_globalStates == null)
                return result;


            result.AddRange(actions.Where(action =>
            {
                if (action.FreeAction.HasInvokableAttribute)
                    return false;

                if (_interactableObjectName != action.FreeAction.PointMenu)
                    return false;

                // An action with no conditions passes, because All over an empty sequence is true.
                var possible =
                    new List<string>(action.Conditions).Select(Util.Get2ValuesFromString).All(condition =>
                        _globalStates.TryGetValue(condition.Item1, out _)
                        && _globalStates[condition.Item1] == condition.Item2);

                // Only actions that pass the first two checks get this flag written; skipped ones
                // keep the value from an earlier pass, and Interactable later reads it.
                action.PossibleToExecute = possible;

                return possible;
            }));

            return result;
        }
    }
}
