/*
 * Press-and-hold recording state, entered from idle after the recording has started. Entry shows
 * the stop icon and visualizer at the default height. Releasing stops the recording and goes to
 * Send if a recognition callback arrived meanwhile, otherwise back to idle; starting a drag hands
 * off to Locking with the pointer-to-button offset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Core.UI.ChatAi.AiChatInputButton
{
    public class AiChatInputButtonStateRecordRecording : AiChatInputButtonStateRecordBase
    {
        /// <summary>
        /// Set by any recognition callback, whatever its text, even empty, and read only when the
        /// pointer is released.
        /// </summary>
        private bool _speechRecognized;
        
        public AiChatInputButtonStateRecordRecording(AiChatInputButtonStateBase previous) : base(previous)
        {
        }

        protected override void Enter()
        {
            View.recordButtonViewController.SetIcon(false);
            View.recordButtonViewController.SetVisualizerActive(true);
            View.recordButtonViewController.SetYPosition(View.recordButtonViewController.DefaultYPosition);
        }
        
        public override AiChatInputButtonStateBase OnRecordButtonPointerUp()
        {
            Controller.InvokeStopRecord();
            if (!_speechRecognized)
                return new AiChatInputButtonStateRecordIdle(this);
            return new AiChatInputButtonStateSend(this);
        }

        public override AiChatInputButtonStateBase OnSpeechRecognized(string _)
        {
            _speechRecognized = true;
            return null;
        }
        
        public override AiChatInputButtonStateBase OnRecordButtonBeginDrag(PointerEventData eventData)
        {
            // Anchored position minus pointer position, so Locking can add it back to later
            // pointer positions and keep the grab point.
            var delta = View.recordButtonViewController.RectTransform.anchoredPosition - eventData.position;
            return new AiChatInputButtonStateRecordLocking(this, delta);
        }

        public override void OnBeforeExit(bool transitionToNewState)
        {
            // Leaving without a successor cancels the recording instead of stopping it, so nothing
            // is sent.
            if(transitionToNewState) return;
            Controller.InvokeCancelRecord();
        }
    }
}
