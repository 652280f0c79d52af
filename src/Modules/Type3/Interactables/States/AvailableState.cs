/*
 * Interactable state in which the object can be used: entering it outlines the object, enables its
 * collider and signals that it may be grabbed. The default variant moves to focused when the
 * pointer rests on the object. The touch variant waits for a tap on the object and either opens
 * the action menu or, when the sole action has the single-tap attribute, runs it at once. Both
 * variants drop to unavailable when the interactable turns inactive.
 */
using System.Linq;
using Core.Signals;
using Supyrb;

namespace Modules.Type3.Interactables.States
{
    public class AvailableState : InteractableState
    {
        /// <summary>
        /// The constructor is private, so only the nested variants can be created.
        /// </summary>
        private AvailableState(Interactable interactable, InputProcessors.InputProcessor inputProcessor) : base(interactable, inputProcessor)
        {
            Interactable.SetLayer(Visuals.Visual.InteractableLayer.Outline);
            Interactable.ToggleCollider(true);
            Signals.Get<ToggleGrabbableSignal>().Dispatch(Interactable, true);
        }

        public class AvailableStateDefault : AvailableState
        {
            public AvailableStateDefault(Interactable interactable, InputProcessors.InputProcessor inputProcessor) : base(interactable, inputProcessor)
            {
            }

            public override InteractableState UpdateAndReturnNextState()
            {
                // Deactivation is checked first, so an inactive object never focuses.
                if (!Interactable.Active)
                {
                    return InputProcessor.CreateUnavailableState(Interactable);
                }

                // Returning null keeps the current state.
                return !InputProcessor.PointedInteractableEquals(Interactable) ? null : InputProcessor.CreateFocusedState(Interactable);
            }
        }

        public class AvailableStateTouch : AvailableState
        {
            public AvailableStateTouch(Interactable interactable, InputProcessors.InputProcessor inputProcessor) : base(interactable, inputProcessor)
            {
            }

            public override InteractableState UpdateAndReturnNextState()
            {
                if (!Interactable.Active)
                {
                    return InputProcessor.CreateUnavailableState(Interactable);
                }

                if (!InputProcessor.IsClicked() || !InputProcessor.PointedInteractableEquals(Interactable))
                {
                    return null;
                }

                // Zero actions or several actions open the menu; only exactly one action may run
                // directly.
                if (Interactable.AvailableActions.Count != 1)
                {
                    return InputProcessor.CreateOpenState(Interactable);
                }

                var freeAction = Interactable.AvailableActions.First();
                // A single action without the single-tap attribute still goes through the menu.
                if (freeAction.FreeAction.HasSingleTapAttribute)
                {
                    freeAction.ActionCallbackAsync().Forget();
                    // The state turns unavailable right after starting the action and becomes
                    // available again once the interactable reports Active.
                    return InputProcessor.CreateUnavailableState(Interactable);
                }
                return InputProcessor.CreateOpenState(Interactable);
            }
        }
    }
}
