using Core.Common;
using Modules.Type3.Interactables;

namespace Modules.Type3.ModeProcessors
{
    /// <summary>
    /// Exam mode allows every action and only removes once-only actions after they run.
    /// </summary>
    public class ExamProcessor : ModeProcessor
    {
        private InteractableAction _lastExecuted;

        public ExamProcessor(Type3Controller controller) : base(controller) { }


        /// <summary>
        /// Invokable actions are never recorded, so PostProcess leaves them in place.
        /// </summary>
        public override bool ExecutionPermission(InteractableAction action)
        {
            // Экшен требуется выполнить только один раз за весь кейс
            // При его выполнении он будет удален
            if (!action.FreeAction.HasInvokableAttribute)
                _lastExecuted = action;

            // В экзамене проверок не происходит никаких
            return true;
        }

        public override void PostProcess()
        {
            // Returns when nothing was recorded or the recorded action lacks the once attribute.
            if (!_lastExecuted?.FreeAction.HasOnceAttribute ?? true)
                return;

            _lastExecuted.Interactable.AllActions.Remove(_lastExecuted);
            // Lets listeners react when the removal empties an interactable.
            controller.EmptyStatesUpdate?.Invoke();

            _lastExecuted = null;
        }

        public override CaseMode GetMode()
        {
            return CaseMode.Exam;
        }
    }
}
