/*
 * Handles an interactable while the mouse rests on it in the non-VR world. It marks the object
 * selectable and shows the description of its first action when it has a single answer. It waits
 * for a left click that is not over UI. The click leads to the blink state for a single answer or
 * the open answer list otherwise. Losing hover sends it back to passive.
 */
using Core.OpenWorld;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CoreNonVr.OpenWorld.InteractableObject
{
    public class InteractableObjectFocusStatePeripheral : InteractableObjectState<OpenWorldViewNonVr>
    {
        public InteractableObjectFocusStatePeripheral(InteractableObjectState<OpenWorldViewNonVr> previous) : base(previous) { }
        
        public override void Enter()
        {
            Io.SetLayer(IOLayer.SelectableObject);
        }

        public override InteractableObjectState<OpenWorldViewNonVr> Update()
        {
            if (Io.IsSingleAnswer)
            {
                // Refreshed every frame, so the description stays shown while the object is
                // focused.
                Owc.view.SetAnswerDescription(Io.ButtonActions[0].description);
            }
            if (!Io.IsHovered())
                return new InteractableObjectPassiveStatePeripheral(this);
            // Clicks over UI elements are ignored so pressing an answer button does not also
            // re-trigger the object.
            if (EventSystem.current.IsPointerOverGameObject())
                return null;
            if (!Input.GetMouseButtonDown(0))
                return null;
            if (Io.IsSingleAnswer)
                return new InteractableObjectBlinkStatePeripheral(this);
            return new InteractableObjectOpenStatePeripheral(this);
        }
    }
}
