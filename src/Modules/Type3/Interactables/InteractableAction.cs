/*
 * Runs one free action offered on an interactable. ActionCallbackAsync hides the buttons and
 * cursor, asks the mode processor for permission, applies the immediate state effects, and reports
 * the action id to the estimator unless the action is invokable. It then runs the action's
 * functions, waits for its animations, and applies post effects and post functions.
 * AnimationsCallback fires every animator trigger at once, optionally placing the player animator
 * in front of the camera, and waits until all animations finish, time runs out or the controller
 * stops, before cancelling the waits and putting the player animator away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Books;
using Core.PlayerManager;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Modules.Type3.Interactables
{
    public class InteractableAction
    {
        public readonly FreeAction FreeAction;
        public readonly string[] Conditions;
        public bool PossibleToExecute;
        public string Description;
        public readonly Interactable Interactable;
        private const string PlayerAnimatorGameObjectName = "PlayerAnimator";
        private readonly Transform _camTransform;

        private readonly Type3Controller _controller;

        public InteractableAction(FreeAction freeAction, Interactable interactable, Type3Controller controller, IPlayerManager playerManager)
        {
            _controller = controller;
            Interactable = interactable;
            FreeAction = freeAction;
            Conditions = freeAction.ConditionStates;
            Description = freeAction.NameAction;
            // The camera transform is cached so the player animator can be attached to it during
            // animations.
            _camTransform = playerManager.GetCamera().transform;
        }


        public async UniTaskVoid ActionCallbackAsync()
        {
            _controller.view.HideButtons();
            Signals.Get<ToggleCursorSignal>().Dispatch(false);
            // On refusal the buttons stay hidden and the cursor stays off, and no state or
            // estimate changes.
            if (!_controller.modeProcessor.ExecutionPermission(this))
            {
                return;
            }

            if (FreeAction.StatesImmediateEffect != null)
            {
                var immediateEffectList = new List<string>(FreeAction.StatesImmediateEffect);

                _controller.UpdateStatesWithStrings(immediateEffectList);
            }

            if (!FreeAction.HasInvokableAttribute)
            {
                // With no estimator, nothing is scored.
                _controller.Estimator?.TryPerformActionById(FreeAction.IdActionInt);
            }
            _controller.functions.Execute(FreeAction.Functions, _controller, this);
            // Post effects are applied only after the animation wait has ended, whether by
            // completion or by giving up.
            await AnimationsCallback(_controller);

            _controller.UpdateStatesWithStrings(FreeAction.StatesPostEffect);
            // Exceptions from post functions are logged and not rethrown, so they do not escape
            // this fire-and-forget task.
            try
            {
                 _controller.functions.Execute(FreeAction.PostFunctions, _controller, this);
            }
            catch (Exception e)
            {
                Debug.Log($"[Type3Controller] Exception caughted -> {e}");
            }
        }

        private async UniTask AnimationsCallback(Type3Controller controller)
        {
            if (FreeAction.TriggerNames == null)
            {
                return;
            }

            // One flag per trigger; each PlayAnimation sets its own index when its state reaches
            // the end.
            var animationsFinished = new bool[FreeAction.TriggerNames.Length];
            GameObject playerAnimatorGameObject = null;
            // The shared token lets the pending waits in PlayAnimation calls stop once the overall
            // wait ends.
            var animationCts = new CancellationTokenSource();

            for (var index = 0; index < FreeAction.TriggerNames.Length; index++)
            {
                // Each entry holds an object name, a trigger name and a layer name that may be
                // empty.
                var (objectWithAnimatorName, animatorTriggerName, animationLayer) =
                    Common.Util.Get3ValuesFromString(FreeAction.TriggerNames[index]);


                if (objectWithAnimatorName == PlayerAnimatorGameObjectName)
                {
                    // This search includes inactive objects, since the player animator is disabled
                    // after each use. When found, it is attached to the camera at a fixed local
                    // pose.
                    playerAnimatorGameObject = UnityEngine.Object.FindObjectsByType<Animator>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(x => x.name == PlayerAnimatorGameObjectName)?.gameObject;

                    if (playerAnimatorGameObject != null)
                    {
                        playerAnimatorGameObject.SetActive(true);
                        playerAnimatorGameObject.transform.SetParent(_camTransform, false);
                        playerAnimatorGameObject.transform.localPosition = new Vector3(0, -1.08f, 0.55f);
                        playerAnimatorGameObject.transform.localRotation = Quaternion.Euler(new Vector3(-17.65f,0,0));
                    }
                }

                // This search skips inactive objects and matches by name substring, so the first
                // animator whose name contains the given text is used.
                var animator =
                    UnityEngine.Object.FindObjectsByType<Animator>(FindObjectsSortMode.None).FirstOrDefault(
                        x => x.name.Contains(objectWithAnimatorName));

                PlayAnimation(animator, animatorTriggerName, animationLayer, index, animationCts).Forget();
            }

            var start = DateTime.Now;

            // Checked each frame: the wait ends when every flag is set, when the Seconds part of
            // the elapsed time exceeds five, or when the controller is null or not running.
            await UniTask.WaitUntil(() =>
            {
                var highAmountSeconds = (DateTime.Now - start).Seconds > 5;
                var finished = animationsFinished.All(flag => flag);
                var controllerStopped = !(controller?.IsRunning() ?? false);
                return finished || highAmountSeconds || controllerStopped;
            });
            // Cancelling stops any PlayAnimation still waiting, so its flag is never set.
            animationCts.Cancel();

            // The player animator is hidden again and put back under the controller's model, or
            // destroyed if there is no model.
            if (playerAnimatorGameObject != null)
            {
                playerAnimatorGameObject.SetActive(false);
                if (controller.Model != null)
                {
                    playerAnimatorGameObject.transform.SetParent(controller.Model.transform);
                }
                else
                {
                    UnityEngine.Object.Destroy(playerAnimatorGameObject);
                }

            }

            async UniTaskVoid PlayAnimation(Animator animator, string triggerName, string layerName, int index, CancellationTokenSource cts)
            {
                animator.ResetTrigger(triggerName);
                animator.SetTrigger(triggerName);

                // An empty layer name means base layer 0.
                var layer = string.IsNullOrEmpty(layerName) ? 0 : animator.GetLayerIndex(layerName);

                // Completion is detected in three steps: a transition starts, that transition
                // ends, then the current state's normalized time reaches 1, one full play.
                await UniTask.WaitUntil(() => animator.IsInTransition(layer),
                    PlayerLoopTiming.Update,
                    cts.Token);

                await UniTask.WaitUntil(() => !animator.IsInTransition(layer),
                    PlayerLoopTiming.Update,
                    cts.Token);

                await UniTask.WaitUntil(() => animator.GetCurrentAnimatorStateInfo(layer).normalizedTime >= 1,
                    PlayerLoopTiming.Update,
                    cts.Token);

                animationsFinished[index] = true;
            }
        }
    }
}
