/*
 * Moves and aims a first-person player rig through its view component, acting on signals that
 * teleport, pin or turn the player and that show or pick an aiming reticule, and plays timed hand
 * animations. Awake fetches the view, subscribes, then sets Initialized, which the player manager
 * waits on before using this controller. Whether reticules are shown is a flag kept here, which
 * links ToggleReticules and SelectReticule.
 */
using System;
using System.Threading;
using Core.PlayerManager;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Platform.PlayerManager.Peripheral.Controller
{
    public class PlayerControllerPeripheral : PlayerController
    {
        private Animator _animator;
        private PlayerControllerViewPeripheral _view;
        private bool _reticulesShown;

        private CameraLookAtObjectSignal _cameraLookAtObjectSignal;
        private ToggleReticulesSignal _toggleReticulesSignal;
        private SelectReticuleSignal _selectReticuleSignal;
        private PinPlayerSignal _pinPlayerSignal;
        private MovePlayerSignal _movePlayerSignal;

        public void Awake()
        {
            _view = GetComponent<PlayerControllerViewPeripheral>();
            _animator = _view.GetPlayerAnimator();

            Supyrb.Signals.Get(out _cameraLookAtObjectSignal);
            _cameraLookAtObjectSignal.AddListener(LookAtObject);

            Supyrb.Signals.Get(out _toggleReticulesSignal);
            _toggleReticulesSignal.AddListener(ToggleReticules);

            Supyrb.Signals.Get(out _selectReticuleSignal);
            _selectReticuleSignal.AddListener(SelectReticule);

            Supyrb.Signals.Get(out _pinPlayerSignal);
            _pinPlayerSignal.AddListener(Pin);

            Supyrb.Signals.Get(out _movePlayerSignal);
            _movePlayerSignal.AddListener(MoveTo);

            Initialized = true;
        }

        /// <summary>
        /// A null point sends the player to a fixed spot at (0, 1.3, 0) with zero rotation.
        /// Otherwise the body lands 0.8 units above the point, facing the point's rotation: a point
        /// at (4, 0, 2) gives (4, 0.8, 2). The rigidbody is then freed and the panel shown.
        /// </summary>
        private void MoveTo(GameObject point)
        {
            _view.firstPersonController.fpsRigidbody.position = point == null ? new Vector3(0, 1.3f, 0) : point.transform.position + Vector3.up * 0.8f;
            _view.player.eulerAngles = point == null ? default : point.transform.eulerAngles;
            _view.firstPersonController.RotateView(point == null ? default : point.transform.eulerAngles);
            SetKinematic(false);
            SetActivePanel(true);
        }

        private void LookAtObject(Transform target)
        {
            // LookAt turns only the transform, so its resulting angles are passed to RotateView to
            // make the controller's view match the new facing.
            _view.player.LookAt(target);
            _view.firstPersonController.RotateView(_view.player.eulerAngles);
        }

        public override Camera GetCamera()
        {
            return _view.cam;
        }

        public override Transform GetLookTarget()
        {
            return _view.lookTarget;
        }

        public void SetKinematic(bool val)
        {
            _view.firstPersonController.fpsRigidbody.isKinematic = val;
        }

        public void SetActivePanel(bool val)
        {
            _view.SetActivePanel(val);
        }

        private void ToggleReticules(bool active)
        {
            if (_view is null)
                _view = GetComponent<PlayerControllerViewPeripheral>();

            // The argument comes from Cursor and is true when the cursor is locked.
            _reticulesShown = active;

            // Showing reticules selects the first one, and hiding them goes through the same call,
            // which clears them all.
            SelectReticule(0);
        }

        /// <summary>
        /// All reticules are hidden first, so at most one stays visible. While reticules are shown,
        /// index must lie within reticules; while they are hidden, any index only clears them.
        /// </summary>
        private void SelectReticule(int index)
        {
            if (_view is null)
                _view = GetComponent<PlayerControllerViewPeripheral>();

            foreach (var r in _view.reticules)
                r.SetActive(false);

            if (!_reticulesShown)
                return;

            _view.reticules[index].SetActive(true);
        }


        private void Pin(Transform target)
        {
            // The camera changes only its height, to the target's y. The player then takes the
            // target's x and z but keeps its own y: a target at (2, 1, 5) and a player at (0, 0.5,
            // 0) give a player at (2, 0.5, 5).
            var camera = _view.firstPersonController.playerCamera.transform;
            var cameraPosition = camera.position;
            cameraPosition = new Vector3(cameraPosition.x, target.position.y, cameraPosition.z);
            camera.position = cameraPosition;

            var targetTransform = target.transform;
            var position = targetTransform.position;
            _view.player.position = new Vector3(position.x, _view.player.position.y, position.z);
            _view.firstPersonController.RotateView(targetTransform.eulerAngles);
        }

        /// <summary>
        /// Each hand animation shows the animator object, fires a trigger, waits a fixed time and
        /// hides the object again. If the token is cancelled, the delay throws and the hide step
        /// does not run.
        /// </summary>
        public override async UniTask ActivateGlovesAnimation(CancellationToken token = default)
        {
            _animator.gameObject.SetActive(true);
            _animator.SetTrigger(ObrabotkaToPerchatka);
            // The glove materials stay on until SetupDefaultMaterials runs, as
            // DisposeGlovesAnimation does.
            _view.ChangeGlovesMaterials();
            await UniTask.Delay(TimeSpan.FromSeconds(2.5), cancellationToken: token);
            _animator.gameObject.SetActive(false);
        }

        public override async UniTask ActivateWashHandsAnimation(CancellationToken token = default)
        {
            _animator.gameObject.SetActive(true);
            _animator.SetTrigger(PerchatkaToObrabotka);
            await UniTask.Delay(TimeSpan.FromSeconds(2), cancellationToken: token);
            _animator.gameObject.SetActive(false);
        }

        public override async UniTask DisposeGlovesAnimation(CancellationToken token = default)
        {
            _animator.gameObject.SetActive(true);
            _animator.SetTrigger(PerchatkaToObrabotka);
            _view.SetupDefaultMaterials();
            await UniTask.Delay(TimeSpan.FromSeconds(2.5), cancellationToken: token);
            _animator.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            _cameraLookAtObjectSignal?.RemoveListener(LookAtObject);
            _toggleReticulesSignal?.RemoveListener(ToggleReticules);
            _selectReticuleSignal?.RemoveListener(SelectReticule);
            _pinPlayerSignal?.RemoveListener(Pin);
            _movePlayerSignal?.RemoveListener(MoveTo);
        }
    }
}
