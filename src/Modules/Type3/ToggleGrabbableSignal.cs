/*
 * Defines a Supyrb signal whose payload is an Interactable and a bool; Invoke only defers to the
 * base signal.
 */
using Modules.Type3.Interactables;
using Supyrb;

namespace Modules.Type3
{
    public class ToggleGrabbableSignal : Signal<Interactable, bool>
    {
        protected override void Invoke(int index)
        {
            base.Invoke(index);
        }
    }
}
