/*
 * Mouse-style input processor that, on each update, casts a ray from the main camera through the
 * pointer and stores the first interactable hit. While the pointer is over UI it stores nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Modules.Type3.Interactables.InputProcessors
{
    public class DefaultInputProcessor : InputProcessor
    {
        private readonly Camera _camera;

        public DefaultInputProcessor()
        {
            // The main camera is captured once here, so a later camera change is not followed.
            _camera = Camera.main;
        }

        public override bool IsClicked()
        {
            return Input.GetMouseButtonDown(0);
        }

        public override bool IsOverUI()
        {
            // Checks both the default pointer and touch id 0, so a pointer over UI from either
            // source counts.
            return EventSystem.current.IsPointerOverGameObject()
                   || EventSystem.current.IsPointerOverGameObject(0);
        }

        public override void Update()
        {
            if (IsOverUI())
            {
                PointedInteractable = null;
                return;
            }
            var mousePosition = Input.mousePosition;
            var ray = _camera.ScreenPointToRay(mousePosition);
            PointedInteractable = InteractablePointedByRay(ray);
        }
    }
}
