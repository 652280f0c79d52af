/*
 * Base for the per-mode rules applied when the player triggers an action. Create picks the
 * learning, self-check or exam processor for a CaseMode and throws on any other value. By default
 * every action may run; subclasses supply PostProcess and report their mode through GetMode.
 */
using Core.Common;
using Core.CorrectnessIndicator;
using Modules.Type3.Interactables;

namespace Modules.Type3.ModeProcessors
{
    public abstract class ModeProcessor
    {
        protected readonly Type3Controller controller;

        protected ModeProcessor(Type3Controller controller)
        {
            this.controller = controller;
        }

        public static ModeProcessor Create(CaseMode mode, Type3Controller controller,
            ICorrectnessIndicator correctnessIndicator)
        {
            ModeProcessor modeProcessor = mode switch
            {
                CaseMode.Learning => new LearningProcessor(controller, correctnessIndicator),
                CaseMode.Selfcheck => new SelfcheckProcessor(controller, correctnessIndicator),
                CaseMode.Exam => new ExamProcessor(controller),
                _ => throw new System.ArgumentOutOfRangeException(nameof(mode), mode, null)
            };

            return modeProcessor;
        }

        public virtual bool ExecutionPermission(InteractableAction a)
        {
            return true;
        }

        public abstract void PostProcess();

        public abstract CaseMode GetMode();
    }
}
