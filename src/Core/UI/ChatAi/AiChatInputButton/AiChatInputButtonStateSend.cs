/*
 * Shows the send button on entry; pressing it asks the controller to send and switches to Loading,
 * where every further input event is ignored.
 */
namespace Core.UI.ChatAi.AiChatInputButton
{
    public class AiChatInputButtonStateSend: AiChatInputButtonStateBase
    {
        public AiChatInputButtonStateSend(AiChatInputButtonController controller, AiChatInputButtonView view) : base(controller, view)
        {
            Enter();
        }
        public AiChatInputButtonStateSend(AiChatInputButtonStateBase previous) : base(previous)
        {
            Enter();
        }
        
        private void Enter()
        {
            View.ShowSendButton();
        }

        public override AiChatInputButtonStateBase OnSendButtonPressed()
        {
            Controller.InvokeSend();
            return new AiChatInputButtonStateLoading(this);
        }
    }
}
