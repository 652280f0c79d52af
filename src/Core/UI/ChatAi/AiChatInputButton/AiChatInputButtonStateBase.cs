/*
 * Base of the chat input button's state machine: each state holds the shared controller and view,
 * and every input handler returns either a next state or null. The copying constructor passes the
 * controller and view on from the outgoing state, which is how the derived states chain into each
 * other. All default handlers return null, which is also what derived states return when they stay
 * put, and OnBeforeExit does nothing unless overridden.
 */
using UnityEngine.EventSystems;

namespace Core.UI.ChatAi.AiChatInputButton
{
    public abstract class AiChatInputButtonStateBase
    {
        protected readonly AiChatInputButtonController Controller;
        protected readonly AiChatInputButtonView View;
        protected AiChatInputButtonStateBase(AiChatInputButtonController controller, AiChatInputButtonView view)
        {
            Controller = controller;
            View = view;
        }

        protected AiChatInputButtonStateBase(AiChatInputButtonStateBase previous)
        {
            Controller = previous.Controller;
            View = previous.View;
        }

        public virtual AiChatInputButtonStateBase OnRecordButtonPointerDown()
        {
            return null;
        }

        public virtual AiChatInputButtonStateBase OnRecordButtonPointerUp()
        {
            return null;
        }

        public virtual AiChatInputButtonStateBase OnRecordButtonBeginDrag(PointerEventData eventData)
        {
            return null;
        }

        public virtual AiChatInputButtonStateBase OnRecordButtonDrag(PointerEventData eventData)
        {
            return null;
        }

        public virtual AiChatInputButtonStateBase OnRecordButtonEndDrag()
        {
            return null;
        }

        public virtual AiChatInputButtonStateBase OnSpeechRecognized(string text)
        {
            return null;
        }

        public virtual AiChatInputButtonStateBase AfterSet()
        {
            return null;
        }

        public virtual AiChatInputButtonStateBase OnSendButtonPressed()
        {
            return null;
        }

        public virtual AiChatInputButtonStateBase OnSkipButtonPressed()
        {
            return null;
        }

        /// <summary>
        /// The recording states override this to cancel the recording only when the argument is
        /// false, meaning they are being left without a successor state.
        /// </summary>
        public virtual void OnBeforeExit(bool transitionToNewState)
        {

        }
    }
}
