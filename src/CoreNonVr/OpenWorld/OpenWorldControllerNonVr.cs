/*
 * Runs the non-VR open-world scenario around a first-person player. On each action change it pins
 * the player to the model camera position and lifts that pin when the player moves or the scenario
 * finishes. It wires the close, previous and next buttons; closing asks for confirmation first. It
 * shows a countdown only when the time limit exceeds one second. It flies the model camera from
 * the player to its set pose at process start and back at the end.
 */
using System;
using System.Threading;
using CoreNonVr.PlayerManager;
using Core.Selector;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Core.Books;
using Core.OpenWorld;
using Core.Signals;
using Supyrb;
using UnityEngine;

namespace CoreNonVr.OpenWorld
{
    public abstract class OpenWorldControllerNonVr : OpenWorldController<OpenWorldViewNonVr>
    {
        /// <summary>
        /// True between PostChangeAction and the first player move or PostFinish; it guards the
        /// camera height reset so it runs once per pin.
        /// </summary>
        private bool _playerPinned = false;
        
        protected override void Awake()
        {
            base.Awake();

            var fpcs = FindObjectsByType<FirstPersonController>(FindObjectsSortMode.None);
            // Every FirstPersonController in the scene gets a handler, so whichever one moves
            // first after a pin drops the pin and resets its camera's local height to 0.
            foreach (var fp in fpcs)
            {
                fp.MoveAction += () =>
                {
                    if (!_playerPinned)
                        return;
                    _playerPinned = false;
                    var tr = fp.playerCamera.transform;
                    var pos = tr.localPosition;
                    pos = new Vector3(pos.x, 0, pos.z);
                    tr.localPosition = pos;
                };
            }

            view.closeButton.onClick.AddListener(() =>
            {
                // The first button finishes the scenario, and the second has no callback, so it
                // just dismisses the warning.
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(
                    new WarningTextConfig(TextData.Get(227)),
                    new WarningButtonConfig(() =>
                    {
                        Finish().Forget();
                    }), new WarningButtonConfig()));
            });
            
            view.btnPrev.onClick.AddListener(ButtonPrevListener);
            view.btnNext.onClick.AddListener(ButtonNextListener);
        }
        
        private void ButtonPrevListener()
        {
            // Prev and next turn off the view's custom event system before switching actions,
            // which also stops the view's cursor handling in Update.
            view.ToggleCustomEventSystem(false);
            ChangeAction(false).Forget();
        }
        
        private void ButtonNextListener()
        {
            view.ToggleCustomEventSystem(false);
            ChangeAction(true).Forget();
        }

        protected override void PostLaunch()
        {
            _playerPinned = false;
            view.SetActivePanel(true);

            // The timer label is shown only for limits above one second; a missing limit becomes 0
            // and keeps it hidden, and the callback repeats the check so a hidden label is never
            // written.
            view.timerText.transform.parent.gameObject.SetActive(CurrentScenario.TimeLimit.OrElse(0) > 1);
            ScenarioControllerBase.StartTimer(CurrentScenario.TimeLimit.OrElse(0), Mode, time =>
            {
                if (CurrentScenario.TimeLimit.OrElse(0) > 1)
                    view.timerText.text = time;
            });
        }

        protected override void PostFinish()
        {
            view.SetActivePanel(false);
            
            // Nothing to restore unless an action pinned the player and no move has already reset
            // the camera.
            if (!_playerPinned)
                return;
            _playerPinned = false;
            Debug.Log("[OpenWorldController] Restore player's camera height");
            var fpcs = FindObjectsByType<FirstPersonController>(FindObjectsSortMode.None);
            foreach (var fpc in fpcs)
            {
                var tr = fpc.playerCamera.transform;
                var pos = tr.localPosition;
                pos = new Vector3(pos.x, 0, pos.z);
                tr.localPosition = pos;
            }
        }

        /// <summary>
        /// Order matters here: the first-person controller is enabled before the pin signal, and
        /// the model camera is hidden so the player's camera takes over at its pose.
        /// </summary>
        protected override void PostChangeAction()
        {
            Signals.Get<OpenWorldToggleFpcSignal>().Dispatch(true);
            Signals.Get<PinPlayerSignal>().Dispatch(ModelCameraTrans);
            ModelCameraTrans.gameObject.SetActive(false);
            _playerPinned = true;
        }

        /// <summary>
        /// Sequential tweens: from the player, the model camera moves for 1.5 s, then rotates for 1
        /// s, then zooms to the player's field of view for 1 s. Back toward the player, it zooms to
        /// that view and then to its own view for 1 s each. The character is then placed at the
        /// camera's pose and the first-person controller is re-enabled. With
        /// TweenCancelBehaviour.Complete, cancelling the token completes the running tween at its
        /// end value instead of leaving it midway.
        /// </summary>
        private async UniTask FlyCamera(bool fromPlayer, CancellationToken token)
        {
            var originPos = fromPlayer ? CharacterCtrlTrans.position : ModelCameraTrans.position;
            var originRot = fromPlayer ? CharacterCtrlTrans.eulerAngles : ModelCameraTrans.eulerAngles;
            var posToGoTo = fromPlayer ? ModelCameraTrans.position : CharacterCtrlTrans.position;
            var rotToGoTo = fromPlayer ? ModelCameraTrans.eulerAngles : CharacterCtrlTrans.eulerAngles;
            
            var mcFov = ModelCameraTrans.GetComponent<Camera>().fieldOfView;
            // Falls back to the model camera's own field of view when no FirstPersonController
            // sits on this object.
            float fov = GetComponent<FirstPersonController>()?.playerCamera.fieldOfView ?? mcFov;

            if (!fromPlayer)
            {
                ModelCameraTrans.position = originPos;
                ModelCameraTrans.eulerAngles = originRot;
                await DOTween.To(() => ModelCameraTrans.GetComponent<Camera>().fieldOfView,
                        x => ModelCameraTrans.GetComponent<Camera>().fieldOfView = x, fov, 1)
                    .ToUniTask(TweenCancelBehaviour.Complete, token);
                await DOTween.To(() => ModelCameraTrans.GetComponent<Camera>().fieldOfView,
                        x => ModelCameraTrans.GetComponent<Camera>().fieldOfView = x, mcFov, 1)
                    .ToUniTask(TweenCancelBehaviour.Complete, token);
                // Restores the stored field of view after hiding, so the next flight starts from
                // the model camera's own value.
                ModelCameraTrans.gameObject.SetActive(false);
                CharacterCtrlTrans.position = originPos;
                CharacterCtrlTrans.eulerAngles = originRot;
                Signals.Get<OpenWorldToggleFpcSignal>().Dispatch(true);
                ModelCameraTrans.GetComponent<Camera>().fieldOfView = mcFov;
            }
            else
            {
                await DOTween.To(() => ModelCameraTrans.position, x => ModelCameraTrans.position = x, posToGoTo, 1.5f)
                    .ToUniTask(TweenCancelBehaviour.Complete, cancellationToken: token);
                await DOTween.To(() => ModelCameraTrans.eulerAngles, x => ModelCameraTrans.eulerAngles = x, rotToGoTo, 1)
                    .ToUniTask(TweenCancelBehaviour.Complete, cancellationToken: token);
                await DOTween.To(() => ModelCameraTrans.GetComponent<Camera>().fieldOfView,
                        x => ModelCameraTrans.GetComponent<Camera>().fieldOfView = x, fov, 1)
                    .ToUniTask(TweenCancelBehaviour.Complete, token);
            }
        }

        protected override async UniTask PostStartProcess(CancellationToken cancellationToken)
        {
            await FlyCamera(true, cancellationToken);
        }
        
        protected override async UniTask PostProcessFinished(CancellationToken cancellationToken)
        {
            // The custom event system is turned off before the flight so the answer UI cursor
            // handling stops during the camera move.
            view.ToggleCustomEventSystem(false);
            await FlyCamera(false, cancellationToken);
        }
    }
}
