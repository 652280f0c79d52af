/*
 * After each action in learning mode, shows a correct indicator once any history exists. It then
 * takes the first currently required step and pushes that step's associated action ids to every
 * interactable's learning filter, and its hint text to the speaker and the wall hint.
 */
using System.Linq;
using Core.Common;
using Core.CorrectnessIndicator;
using Cysharp.Threading.Tasks;
using TMPro;

namespace Modules.Type3.ModeProcessors
{
    public class LearningProcessor : ModeProcessor
    {
        private readonly ICorrectnessIndicator _correctnessIndicator;

        public LearningProcessor(Type3Controller controller, ICorrectnessIndicator correctnessIndicator)
            : base(controller)
        {
            _correctnessIndicator = correctnessIndicator;
        }

        public override void PostProcess()
        {
            if (controller.Estimator.ActionsHistory.Any()) _correctnessIndicator.Correct().Forget();

            var currentAction = controller.Estimator.CurrentRequiredActions.FirstOrDefault();
            controller.Interactables.ForEach(interactable =>
            {
                // When no step remains, this passes null selectors, and the learning filter then
                // returns no actions.
                interactable.UpdateActionsFilterLearningMode(currentAction?.AssociatedFreeActionsIds);
            });

            var hintText = currentAction?.HintText;
            controller.SpeakersManager.SpeakHint(hintText);

            // With no current step the wall text is cleared to empty rather than set to null.
            if (controller.wallHint != null) controller.wallHint.text = hintText ?? "";
        }

        public override CaseMode GetMode()
        {
            return CaseMode.Learning;
        }
    }
}
