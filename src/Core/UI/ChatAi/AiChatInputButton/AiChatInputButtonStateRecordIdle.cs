/*
 * Resting state of the record button: entering shows the start icon, hides the visualizer and lock
 * animation, and returns the button to its default height. A press starts recording and moves to
 * Recording. Recognized text that is not empty jumps straight to the send button, while null or
 * empty text leaves the state unchanged.
 */
using Core.Common;

namespace Core.UI.ChatAi.AiChatInputButton
{
    public class AiChatInputButtonStateRecordIdle : AiChatInputButtonStateRecordBase
    {
        public AiChatInputButtonStateRecordIdle(AiChatInputButtonController controller, AiChatInputButtonView view) : base(controller, view)
        {
        }

        public AiChatInputButtonStateRecordIdle(AiChatInputButtonStateBase previous) : base(previous)
        {
        }
  
        protected override void Enter()
        {
            View.recordButtonViewController.SetIcon(true);
            View.recordButtonViewController.SetVisualizerActive(false);
            View.recordButtonViewController.SetYPosition(View.recordButtonViewController.DefaultYPosition);
            View.recordButtonViewController.SetLockAnimationActive(false);
        }
        
        public override AiChatInputButtonStateBase OnRecordButtonPointerDown()
        {
            // Recording is started here, before the new state is built, so Recording's own entry
            // only changes visuals.
            Controller.InvokeStartRecord();    
            return new AiChatInputButtonStateRecordRecording(this);
        }

        public override AiChatInputButtonStateBase OnSpeechRecognized(string text)
        {
            if (text.IsNullOrEmpty())
            {
                return null;
            }
            return new AiChatInputButtonStateSend(this);
        }
    }
}
