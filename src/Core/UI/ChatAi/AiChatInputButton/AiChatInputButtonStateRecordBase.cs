/*
 * Shared entry for the recording states: either constructor first switches the view to the record
 * button, then calls the virtual Enter hook so a subclass can set icon, visualizer and position.
 */
namespace Core.UI.ChatAi.AiChatInputButton
{
    public abstract class AiChatInputButtonStateRecordBase : AiChatInputButtonStateBase
    {
        protected AiChatInputButtonStateRecordBase(AiChatInputButtonController controller, AiChatInputButtonView view) : base(controller, view)
        {
            BaseEnter();
        }

        protected AiChatInputButtonStateRecordBase(AiChatInputButtonStateBase previous) : base(previous)
        {
            BaseEnter();
        }

        private void BaseEnter()
        {
            View.ShowRecordButton();
            
            // Runs from the base constructor, before the derived constructor body, so an
            // overriding Enter sees field initializers but not values its own constructor assigns.
            Enter();
        }

        protected virtual void Enter(){}
    }
}
