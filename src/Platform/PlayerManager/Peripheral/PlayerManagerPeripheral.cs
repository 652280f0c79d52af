/*
 * Owns a first-person controller and an orbit controller, keeps one of them as current, and
 * forwards camera, look target and hand animation calls to it. Signals start initialization,
 * switch between room and cabinet camera modes, and show or hide the current controller.
 * Initialization waits until both controllers report Initialized. Until it finishes the current
 * controller is null, so the forwarding members and ChangeCamera rely on it having run first. Each
 * finished initialization or mode change ends by announcing the new camera.
 */
using System;
using System.Threading;
using Core.Common;
using Core.PlayerManager;
using Core.Signals;
using Cysharp.Threading.Tasks;
using CoreNonVr.PlayerManager.PlayerControllerOrbit;
using Platform.PlayerManager.Peripheral.Controller;
using Supyrb;
using UnityEngine;

namespace Platform.PlayerManager.Peripheral
{
    public class PlayerManagerPeripheral : MonoBehaviour, IPlayerManager
    {
        [SerializeField] private PlayerControllerPeripheral playerControllerPeripheral;

        [SerializeField] private PlayerControllerOrbit playerControllerOrbit;

        private PlayerController _currentPlayerController;

        private InitializePlayerManagerSignal _initializePlayerManagerSignal;
        private ChangePlayerManagerCameraType _changePlayerManagerCameraType;
        private ToggleFpcSignal _toggleFpcSignal;
        private OpenWorldToggleFpcSignal _openWorldToggleFpcSignal;

        private CancellationTokenSource _initCts;

        private void Awake()
        {
            Signals.Get(out _initializePlayerManagerSignal);
            _initializePlayerManagerSignal.AddListener(Initialize);

            Signals.Get(out _changePlayerManagerCameraType);
            _changePlayerManagerCameraType.AddListener(ChangeCamera);

            Signals.Get(out _toggleFpcSignal);
            _toggleFpcSignal.AddListener(ToggleFpc);

            Signals.Get(out _openWorldToggleFpcSignal);
            _openWorldToggleFpcSignal.AddListener(OpenWorldToggleFpc);
        }

        private void Initialize()
        {
            // Cancelling the earlier run stops its waits, so after repeated initialize signals
            // only the latest run finishes.
            _initCts?.Cancel();
            _initCts = new CancellationTokenSource();

            InitializeAsync(_initCts.Token).Forget();
        }

        private async UniTaskVoid InitializeAsync(CancellationToken cancellationToken)
        {
            await UniTask.WaitUntil(() => playerControllerOrbit.Initialized, cancellationToken: cancellationToken);
            await UniTask.WaitUntil(() => playerControllerPeripheral.Initialized, cancellationToken: cancellationToken);

            // Both controllers are turned off before the first-person one is turned back on, so
            // the orbit controller ends inactive whatever its state in the scene.
            playerControllerPeripheral.gameObject.SetActive(false);
            playerControllerOrbit.gameObject.SetActive(false);

            _currentPlayerController = playerControllerPeripheral;
            _currentPlayerController.gameObject.SetActive(true);

            playerControllerPeripheral.SetActivePanel(false);

            Signals.Get<PlayerManagerChangedCameraSignal>().Dispatch(_currentPlayerController.GetCamera());
        }

        private void ChangeCamera(ChangePlayerManagerCameraType.Type type)
        {
            // The stored flag is true for cabinet mode, so a request for the mode already active
            // returns here. For example, a stored false with RoomMode requested gives false ==
            // false.
            if (SessionData.Get<bool>(SessionData.Key.PeripheralsCameraMode) == (type == ChangePlayerManagerCameraType.Type.CabinetMode)) return;

            _currentPlayerController.gameObject.SetActive(false);
            SessionData.Set(SessionData.Key.PeripheralsCameraMode, type == ChangePlayerManagerCameraType.Type.CabinetMode);

            switch (type)
            {
                case ChangePlayerManagerCameraType.Type.RoomMode:
                    _currentPlayerController = playerControllerPeripheral;
                    _currentPlayerController.gameObject.SetActive(true);
                    playerControllerPeripheral.SetActivePanel(true);
                    // Unblocking gives Cursor back its click and key handling in room mode.
                    Signals.Get<ToggleCursorBlockSignal>().Dispatch(false);
                    playerControllerOrbit.ResetCamera();
                    break;

                case ChangePlayerManagerCameraType.Type.CabinetMode:
                    // The cursor is freed before the block is set, because Cursor ignores cursor
                    // changes while blocked. With these two dispatches swapped, the cursor would
                    // stay as it was.
                    Signals.Get<ToggleCursorSignal>().Dispatch(true);
                    Signals.Get<ToggleCursorBlockSignal>().Dispatch(true);
                    _currentPlayerController = playerControllerOrbit;
                    _currentPlayerController.gameObject.SetActive(true);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            Signals.Get<PlayerManagerChangedCameraSignal>().Dispatch(_currentPlayerController.GetCamera());
        }

        public Transform GetLookTarget()
        {
            return _currentPlayerController.GetLookTarget();
        }

        public Camera GetCamera()
        {
            return _currentPlayerController.GetCamera();
        }

        public Transform GetItemAnchorPoint()
        {
            // Items are anchored to whichever camera is current, so the anchor moves when the mode
            // changes.
            return GetCamera().transform;
        }

        public async UniTask ActivateWashHandsAnimation(CancellationToken token = default)
        {
            await _currentPlayerController.ActivateWashHandsAnimation(token);
        }

        public async UniTask ActivateGlovesAnimation(CancellationToken token = default)
        {
            await _currentPlayerController.ActivateGlovesAnimation(token);
        }

        public async UniTask DisposeGlovesAnimation(CancellationToken token = default)
        {
            await _currentPlayerController.DisposeGlovesAnimation(token);
        }

        private void ToggleFpc(bool active)
        {
            _currentPlayerController.gameObject.SetActive(active);
        }

        private void OpenWorldToggleFpc(bool val)
        {
            ToggleFpc(val);
            // For the first-person controller, hiding it also makes its rigidbody kinematic, and
            // showing it makes the rigidbody dynamic again.
            if (_currentPlayerController is PlayerControllerPeripheral) playerControllerPeripheral.SetKinematic(!val);
        }

        private void OnDestroy()
        {
            // Cancelling here ends a pending initialization wait, so it does not go on to use the
            // controllers after this object is destroyed.
            _initCts?.Cancel();

            _initializePlayerManagerSignal?.RemoveListener(Initialize);
            _changePlayerManagerCameraType?.RemoveListener(ChangeCamera);
            _toggleFpcSignal?.RemoveListener(ToggleFpc);
            _openWorldToggleFpcSignal?.RemoveListener(OpenWorldToggleFpc);
        }
    }
}
