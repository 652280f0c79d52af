/*
 * Hover state: shows the hint and highlight while the pointer stays on the object, and returns to
 * available when it leaves. A click hides the hint, then opens the action menu when the number of
 * actions is not exactly one, or otherwise runs the sole action and turns unavailable. Unlike the
 * other states, it works in the late update hook.
 */
using System.Linq;

namespace Modules.Type3.Interactables.States
{
    public class FocusedState : InteractableState
    {
        public FocusedState(Interactable interactable, InputProcessors.InputProcessor inputProcessor) : base(interactable, inputProcessor)
        {
            Interactable.ToggleHint(true);
            Interactable.SetLayer(Visuals.Visual.InteractableLayer.Highlight);
        }

        public override InteractableState LateUpdateAndReturnNextState()
        {
            if (!InputProcessor.PointedInteractableEquals(Interactable))
            {
                Interactable.ToggleHint(false);
                return InputProcessor.CreateAvailableState(Interactable);
            }

            if (!InputProcessor.IsClicked())
            {
                return null;
            }

            Interactable.ToggleHint(false);
            if (Interactable.AvailableActions.Count != 1)
            {
                return InputProcessor.CreateOpenState(Interactable);
            }

            Interactable.AvailableActions.First().ActionCallbackAsync().Forget();
            return InputProcessor.CreateUnavailableState(Interactable);
        }
    }
}
