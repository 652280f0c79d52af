/*
 * Hands-free recording after the button has been pushed into its top spot: entry shows the stop
 * icon and visualizer, pins the button at MaxYPosition and reports the lock to the controller. A
 * press cancels, unlocks and returns to idle.
 */
using Core.Common;

namespace Core.UI.ChatAi.AiChatInputButton
{
    public class AiChatInputButtonStateRecordLocked : AiChatInputButtonStateRecordBase
    {
        public AiChatInputButtonStateRecordLocked(AiChatInputButtonStateBase previous) : base(previous)
        {
        }

        public AiChatInputButtonStateRecordLocked(AiChatInputButtonController controller, AiChatInputButtonView view) : base(controller, view)
        {
        }
  
        protected override void Enter()
        {
            View.recordButtonViewController.SetIcon(false);
            View.recordButtonViewController.SetVisualizerActive(true);
            View.recordButtonViewController.SetYPosition(View.recordButtonViewController.MaxYPosition);
            View.recordButtonViewController.SetLockAnimationActive(false);
            Controller.InvokeRecordButtonLock(true);
        }
        
        public override AiChatInputButtonStateBase OnRecordButtonPointerDown()
        {
            Controller.InvokeCancelRecord();
            Controller.InvokeRecordButtonLock(false);
            return new AiChatInputButtonStateRecordIdle(this);
        }

        public override AiChatInputButtonStateBase OnSpeechRecognized(string text)
        {
            // Empty recognition only unlocks and goes back to idle; the recording is not cancelled
            // on this path.
            if (text.IsNullOrEmpty())
            {
                Controller.InvokeRecordButtonLock(false);
                return new AiChatInputButtonStateRecordIdle(this);
            }

            // Non-empty text cancels and unlocks before sending, and the null return keeps this
            // state active afterwards.
            Controller.InvokeCancelRecord();
            Controller.InvokeRecordButtonLock(false);
            Controller.InvokeSend();
            return null;
        }

        public override void OnBeforeExit(bool transitionToNewState)
        {
            // A handled transition has already cancelled or handed over the recording; only a bare
            // exit needs to cancel it here.
            if(transitionToNewState) return;
            Controller.InvokeCancelRecord();
        }
    }
}
