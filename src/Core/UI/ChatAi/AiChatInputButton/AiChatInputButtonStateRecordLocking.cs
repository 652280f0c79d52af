/*
 * Follows the drag that starts during a held recording and decides whether it ends locked. Each
 * drag step moves the button vertically between DefaultYPosition and MaxYPosition and shows the
 * lock hint once the button leaves the bottom band. Ending the drag inside the top band switches
 * to RecordLocked; anywhere else the recording stops and the button returns to idle.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Core.UI.ChatAi.AiChatInputButton
{
    public class AiChatInputButtonStateRecordLocking : AiChatInputButtonStateRecordBase
    {
        /// <summary>
        /// Offset from the pointer to the button's anchored position taken at drag start, so the
        /// button keeps its grab point instead of jumping under the pointer.
        /// </summary>
        private readonly Vector2 _delta;
        
        public AiChatInputButtonStateRecordLocking(AiChatInputButtonStateBase previous, Vector2 delta) : base(previous)
        {
            _delta = delta;
        }

        public override AiChatInputButtonStateBase OnRecordButtonDrag(PointerEventData eventData)
        {
            // Only y is used and it is clamped: with a default of 100 the range is 100 to 150, so
            // a pointer-plus-offset of 180 gives 150 and 90 gives 100.
            var yPosition = Mathf.Clamp((eventData.position + _delta).y, View.recordButtonViewController.DefaultYPosition, View.recordButtonViewController.MaxYPosition);
            View.recordButtonViewController.SetYPosition(yPosition);
            View.recordButtonViewController.SetLockAnimationActive(!CheckUnlock());
            return null;
        }

        public override AiChatInputButtonStateBase OnRecordButtonEndDrag()
        {
            // The lock is checked before the animation is hidden, since the decision depends only
            // on where the button was released.
            var locked = CheckLock();
            View.recordButtonViewController.SetLockAnimationActive(false);
            if (locked)
            {
                return new AiChatInputButtonStateRecordLocked(this);
            }
            Controller.InvokeStopRecord();
            
            return new AiChatInputButtonStateRecordIdle(this);
        }
        
        
        /// <summary>
        /// True within Threshold above the resting height, for example 100 to 105 with a default of
        /// 100; the lock hint stays hidden there.
        /// </summary>
        private bool CheckUnlock()
        {
            var currentPosition = View.recordButtonViewController.RectTransform.anchoredPosition.y;
            var minPossibleYPosition = View.recordButtonViewController.DefaultYPosition;
            var maxPossibleYPosition = View.recordButtonViewController.DefaultYPosition + AiChatInputRecordButtonViewController.Threshold;
            
            return currentPosition >= minPossibleYPosition && currentPosition <= maxPossibleYPosition;
        }

        /// <summary>
        /// True within Threshold below the top, for example 145 to 150 when the maximum is 150;
        /// only a release there locks the recording.
        /// </summary>
        private bool CheckLock()
        {
            var currentPosition = View.recordButtonViewController.RectTransform.anchoredPosition.y;
            var minPossibleYPosition = View.recordButtonViewController.MaxYPosition - AiChatInputRecordButtonViewController.Threshold;
            var maxPossibleYPosition = View.recordButtonViewController.MaxYPosition;
            
            return currentPosition >= minPossibleYPosition && currentPosition <= maxPossibleYPosition;
        }

        public override void OnBeforeExit(bool transitionToNewState)
        {
            // Transitions returned by this state stop or hand over the recording themselves, so
            // only an exit with no successor cancels it.
            if(transitionToNewState) return;
            Controller.InvokeCancelRecord();
        }
    }
}
