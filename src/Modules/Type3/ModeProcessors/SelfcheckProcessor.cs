/*
 * Enforces step order in self-check mode. ExecutionPermission lets invokable actions through; any
 * other action is allowed only if one of the estimator steps tied to it is currently possible, and
 * otherwise a step is flagged as wrong-order and a failure reaction is shown. PostProcess then
 * reads the latest history entry. After a success it removes the last allowed action from its
 * interactable, unless an incomplete step still lists that action, and invokes the controller's
 * EmptyStatesUpdate. CanUpdateStates refuses state changes unless the estimator's check on them
 * returns true.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Core.CorrectnessIndicator;
using Cysharp.Threading.Tasks;
using Modules.Type3.Interactables;
using TMPro;

namespace Modules.Type3.ModeProcessors
{
    public class SelfcheckProcessor : ModeProcessor
    {
        private InteractableAction _lastExecuted;
        private readonly ICorrectnessIndicator _correctnessIndicator;

        public SelfcheckProcessor(
            Type3Controller controller,
            ICorrectnessIndicator correctnessIndicator)
            : base(controller)
        {
            _correctnessIndicator = correctnessIndicator;
        }

        public override bool ExecutionPermission(InteractableAction action)
        {
            // Invokable actions skip the order check and never become _lastExecuted, so
            // PostProcess never removes them.
            if (action.FreeAction.HasInvokableAttribute)
                return true;

            var associatedActions = controller.Estimator.GetAssociatedAction(action.FreeAction);

            var executionPermission =
                associatedActions.Any(a => controller.Estimator.CurrentPossibleActions.Contains(a));

            if (!executionPermission)
            {
                // Marks the first unperformed associated step, or the last one if all are
                // performed; marks nothing if the action has no associated steps.
                var wrongAction = associatedActions.FirstOrDefault(a => !a.Performed)
                                  ?? associatedActions.LastOrDefault();
                if (wrongAction != null)
                    wrongAction.PerformedInWrongOrderOverrideInSelfcheckMode = true;
            }

            if (!executionPermission)
            {
                ReactToActionInSelfcheckMode(true,
                    controller.Estimator.CurrentRequiredActions.FirstOrDefault()?.HintText);
                return executionPermission;
            }

            // Only permitted, non-invokable actions are remembered for removal in PostProcess.
            _lastExecuted = action;

            return executionPermission;
        }

        public override void PostProcess()
        {
            var actionsHistory = controller.Estimator.ActionsHistory;
            // With no history yet there is nothing to judge, so no indicator or hint is shown.
            if (actionsHistory.Count == 0)
                return;

            // Judges the most recent history entry; a mistake keeps the action available so the
            // player can retry it.
            var actionFailed = actionsHistory.Last().MistakeHandler.MistakeMadeLastTime;

            // Не нужно удалять экшн если совершена ошибка
            if (!actionFailed && _lastExecuted != null)
            {
                // True when any incomplete step in any group still lists this action id, in which
                // case the action stays in AllActions for that step.
                var closedGroups = controller.Estimator.Groups.SelectMany(g => g.AllActions)
                    .Where(a => a.Incomplete)
                    .Where(a => a.AssociatedFreeActionsIds.Contains(_lastExecuted.FreeAction.IdAction))
                    .Any();

                if (!closedGroups)
                {
                    _lastExecuted.Interactable.AllActions.Remove(_lastExecuted);
                    controller.EmptyStatesUpdate?.Invoke();
                }
            }

            ReactToActionInSelfcheckMode(actionFailed,
                controller.Estimator.CurrentRequiredActions.FirstOrDefault()?.HintText);
        }

        private void ReactToActionInSelfcheckMode(bool failed, string hint = null)
        {
            // The indicator shows correct on success and incorrect on failure.
            _correctnessIndicator.Show(!failed).Forget();

            if (failed)
            {
                controller.SpeakersManager.SpeakHint(hint);

                // On failure a null hint leaves the current wall text unchanged, although the
                // pending spoken hint is still replaced with null.
                if (hint is not null && controller.wallHint != null)
                    controller.wallHint.text = hint;

                return;
            }

            // Success drops any pending spoken hint and clears the wall text.
            controller.SpeakersManager.CancelNextHint();

            if (controller.wallHint != null)
                controller.wallHint.text = string.Empty;
        }

        public bool CanUpdateStates(IReadOnlyDictionary<string, string> statesToUpdate)
        {
            // Попытака обновления состояния последовала от разумных действий игрока
            if (controller.Estimator.CheckIfStateUpdateLeadsToMistake(statesToUpdate))
                return true;

            // Попытка обновления состояния последовала извне
            // Это не допустимо в режиме самопроверки в случае если состояние может затронуть игрока

            ReactToActionInSelfcheckMode(true, controller.Estimator.CurrentRequiredActions.FirstOrDefault()?.HintText);

            return false;
        }

        public override CaseMode GetMode()
        {
            return CaseMode.Selfcheck;
        }
    }
}
