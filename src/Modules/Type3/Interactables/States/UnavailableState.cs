/*
 * Inactive state of an interactable: entering it resets the visual layer, disables the collider so
 * raycasts skip the object, and signals that it cannot be grabbed. On each update it waits for the
 * interactable to become active, then yields the processor's available state.
 */
using Core.Signals;
using Supyrb;

namespace Modules.Type3.Interactables.States
{
    public class UnavailableState : InteractableState
    {
        public UnavailableState(Interactable interactable, InputProcessors.InputProcessor inputProcessor) : base(interactable, inputProcessor)
        {
            Interactable.SetLayer(Visuals.Visual.InteractableLayer.Default);
            Interactable.ToggleCollider(false);
            Signals.Get<ToggleGrabbableSignal>().Dispatch(Interactable, false);
        }

        public override InteractableState UpdateAndReturnNextState()
        {
            if (!Interactable.Active)
            {
                return null;
            }

            return InputProcessor.CreateAvailableState(Interactable);
        }
    }
}
