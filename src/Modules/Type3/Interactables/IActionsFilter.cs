/*
 * Contract for narrowing a set of interactable actions into a list.
 */
using System.Collections.Generic;

namespace Modules.Type3.Interactables
{
    public interface IActionsFilter
    {
        List<InteractableAction> Filter(IEnumerable<InteractableAction> actions);
    }
}
