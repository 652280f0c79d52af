/*
 * Shows the answer list for a multi-answer object and keeps it until the user clicks somewhere
 * that is not UI. Entering it shows the cursor and clears the answer description. The outside
 * click hides the cursor, clears the answers through the controller and returns to focus.
 */
using Core.OpenWorld;
using Core.Signals;
using Supyrb;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CoreNonVr.OpenWorld.InteractableObject
{
    public class InteractableObjectOpenStatePeripheral : InteractableObjectState<OpenWorldViewNonVr>
    {
        public InteractableObjectOpenStatePeripheral(InteractableObjectState<OpenWorldViewNonVr> previous) : base(previous) { }
        public override void Enter()
        {
            Signals.Get<ToggleCursorSignal>().Dispatch(true);
            Io.ShowMultipleAnswers();
            Owc.view.SetAnswerDescription(null);
        }
        public override InteractableObjectState<OpenWorldViewNonVr> Update()
        {
            var onObject = EventSystem.current.IsPointerOverGameObject();
            // Stays open on any frame without a left click, or when the click lands on UI such as
            // an answer button.
            if (!(Input.GetMouseButtonDown(0) && !onObject))
                return null;
            
            Signals.Get<ToggleCursorSignal>().Dispatch(false);
            Owc.ClearMultipleAnswer();
            return new InteractableObjectFocusStatePeripheral(this);
        }
    }
}
