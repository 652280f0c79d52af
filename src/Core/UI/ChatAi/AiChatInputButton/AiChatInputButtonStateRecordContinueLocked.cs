/*
 * Starts recording as soon as it is constructed, then AfterSet hands over to a RecordLocked state
 * built from this one, resuming a locked recording directly.
 */
namespace Core.UI.ChatAi.AiChatInputButton
{
    public class AiChatInputButtonStateRecordContinueLocked : AiChatInputButtonStateRecordBase
    {
        public AiChatInputButtonStateRecordContinueLocked(AiChatInputButtonController controller, AiChatInputButtonView view) : base(controller, view)
        {
            Controller.InvokeStartRecord();
        }
  
        public override AiChatInputButtonStateBase AfterSet()
        {
            return new AiChatInputButtonStateRecordLocked(this);
        }
    }
}
