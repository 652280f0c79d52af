/*
 * Touch variant of the input processor: the pointed interactable is updated only on the frame a
 * press starts, so it keeps its last value between taps instead of following the pointer. It
 * supplies the touch versions of the available and open states.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Modules.Type3.Interactables.InputProcessors
{
    public class TouchInputProcessor : InputProcessor
    {
        private readonly Camera _camera;

        public TouchInputProcessor()
        {
            _camera = Camera.main;
        }

        public override bool IsClicked()
        {
            return Input.GetMouseButtonDown(0);
        }

        public override bool IsOverUI()
        {
            return EventSystem.current.IsPointerOverGameObject(0);
        }

        public override void Update()
        {
            // Between taps nothing is recast, so PointedInteractable stays as it was at the last
            // tap.
            if (!Input.GetMouseButtonDown(0))
            {
                return;
            }

            // A tap that lands on UI clears the pointed interactable.
            if (EventSystem.current.IsPointerOverGameObject(0))
            {
                PointedInteractable = null;
                return;
            }

            var mousePosition = Input.mousePosition;
            var ray = _camera.ScreenPointToRay(mousePosition);
            PointedInteractable = InteractablePointedByRay(ray);
        }

        public override States.AvailableState CreateAvailableState(Interactable interactable)
        {
            return new States.AvailableState.AvailableStateTouch(interactable, this);
        }

        public override States.OpenState CreateOpenState(Interactable interactable)
        {
            return new States.OpenState.OpenStateTouch(interactable, this);
        }
    }
}
