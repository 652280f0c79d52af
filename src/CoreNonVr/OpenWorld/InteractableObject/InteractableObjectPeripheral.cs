/*
 * Mouse-and-keyboard version of an interactable object. It starts in the passive state and gets a
 * kinematic Rigidbody during init. Hover is decided by a raycast from the main camera through the
 * mouse position. The multiple-answer panel is shown through the controller at the zero position.
 */
using Core.OpenWorld;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CoreNonVr.OpenWorld.InteractableObject
{
    public class InteractableObjectPeripheral : InteractableObject<OpenWorldViewNonVr>
    {
        protected override InteractableObjectState<OpenWorldViewNonVr> GetInitialState()
        {
            return new InteractableObjectPassiveStatePeripheral(this, Controller);
        }

        protected override void PostInit()
        {
            // Reuses an existing Rigidbody if present; making it kinematic keeps physics from
            // moving the object.
            if (!gameObject.TryGetComponent(out Rigidbody rb))
            {
                rb = gameObject.AddComponent<Rigidbody>();
            }

            rb.isKinematic = true;
        }

        /// <summary>
        /// Returns false when there is no event system or main camera, or when the pointer is over
        /// UI, so UI always takes priority over world objects.
        /// </summary>
        public override bool IsHovered()
        {
            if (EventSystem.current == null)
                return false;
            if (EventSystem.current.IsPointerOverGameObject())
                return false;
            if (Camera.main == null) 
                return false;
            // The raycast result is not checked; when nothing is hit within 100 units
            // hit.transform is null and the method returns false.
            Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var hit, 100);
            // Only a hit on this exact GameObject counts, so a collider on a child object does not
            // report hover.
            return hit.transform != null && hit.transform.gameObject == gameObject;
        }

        public override void ShowMultipleAnswers()
        {
            Controller.ShowMultipleAnswer(ButtonActions, Vector3.zero);
        }
    }
}
