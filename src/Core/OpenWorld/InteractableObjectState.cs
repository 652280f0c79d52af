/*
 * Base for one state of an interactable object; Update returns the next state or null. The copy
 * constructor carries the object and controller references from the previous state forward.
 */
namespace Core.OpenWorld
{
    public abstract class InteractableObjectState<T> where T : OpenWorldView
    {
        protected InteractableObject<T> Io;
        protected OpenWorldController<T> Owc;
        public abstract void Enter();
        public abstract InteractableObjectState<T> Update();

        protected InteractableObjectState() { }
        protected InteractableObjectState(InteractableObjectState<T> previous)
        {
            Io = previous.Io;
            Owc = previous.Owc;
        }
    }
}
