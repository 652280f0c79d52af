/*
 * Base of the interactable state machine: each state keeps the interactable and the input
 * processor that created it, and its update hooks return the next state, or null to stay as it is.
 * Both hooks stay by default.
 */
namespace Modules.Type3.Interactables.States
{
    public abstract class InteractableState
    {
        protected readonly Interactable Interactable;
        protected readonly InputProcessors.InputProcessor InputProcessor;

        protected InteractableState(Interactable interactable, InputProcessors.InputProcessor inputProcessor)
        {
            Interactable = interactable;
            InputProcessor = inputProcessor;
        }

        public virtual InteractableState UpdateAndReturnNextState()
        {
            return null;
        }
        public virtual InteractableState LateUpdateAndReturnNextState()
        {
            return null;
        }
    }
}
