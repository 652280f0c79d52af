/*
 * Shows the load indicator on entry and overrides no handler, so every input event gets the base
 * null result while this state is active.
 */
namespace Core.UI.ChatAi.AiChatInputButton
{
    public class AiChatInputButtonStateLoading : AiChatInputButtonStateBase
    {
        public AiChatInputButtonStateLoading(AiChatInputButtonStateBase previous) : base(previous)
        {
            Enter();
        }

        public AiChatInputButtonStateLoading(AiChatInputButtonController controller, AiChatInputButtonView view) : base(controller, view)
        {
            Enter();
        }

        private void Enter()
        {
            View.ShowLoading();
        }
    }
}
