/*
 * Base for input processors: subclasses supply click and UI checks and refresh PointedInteractable
 * in Update, and the interactable states query it through PointedInteractableEquals. It is also
 * the factory for those states and passes itself to each one, so every state keeps asking the same
 * processor. Subclasses may replace the available and open state variants.
 */
using Modules.Type3.Interactables.States;
using UnityEngine;

namespace Modules.Type3.Interactables.InputProcessors
{
    public abstract class InputProcessor
    {
        protected Interactable PointedInteractable;
        /// <summary>
        /// A reused five-slot hit buffer avoids allocation on every raycast; any hits beyond five
        /// are dropped.
        /// </summary>
        private readonly RaycastHit[] _raycastHits = new RaycastHit[5];
        public abstract bool IsClicked();
        public abstract bool IsOverUI();
        public abstract void Update();
        
        protected Interactable InteractablePointedByRay(Ray ray)
        {
            // Hits come back in no guaranteed distance order, and the first one whose collider
            // object has an Interactable wins; rays reach 100 units.
            var size = Physics.RaycastNonAlloc(ray, _raycastHits, 100f);
            for (int i = 0; i < size; i++)
            {
                var interactable = _raycastHits[i].collider.gameObject.GetComponent<Interactable>();
                if (interactable)
                {
                    return interactable;
                }
            }

            return null;
        }

        public bool PointedInteractableEquals(Interactable interactable)
        {
            return PointedInteractable == interactable;
        }

        public virtual AvailableState CreateAvailableState(Interactable interactable)
        {
            return new AvailableState.AvailableStateDefault(interactable, this);
        }
    
        public virtual OpenState CreateOpenState(Interactable interactable)
        {
            return new OpenState.OpenStateDefault(interactable, this);
        }

        public InteractableState CreateFocusedState(Interactable interactable)
        {
            return new FocusedState(interactable, this);
        }

        public UnavailableState CreateUnavailableState(Interactable interactable)
        {
            return new UnavailableState(interactable, this);
        }
    }
}
