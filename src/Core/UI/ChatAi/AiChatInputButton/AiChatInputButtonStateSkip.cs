/*
 * Shows the skip button from its constructor; each press invokes the controller's skip action and
 * returns null, so the state stays and every press skips again.
 */
namespace Core.UI.ChatAi.AiChatInputButton
{
    public class AiChatInputButtonStateSkip : AiChatInputButtonStateBase
    {
        public AiChatInputButtonStateSkip(AiChatInputButtonController controller, AiChatInputButtonView view) : base(controller, view)
        {
            View.ShowSkipButton();
        }

        public override AiChatInputButtonStateBase OnSkipButtonPressed()
        {
            Controller.InvokeSkip();
            return null;
        }
    }
}
