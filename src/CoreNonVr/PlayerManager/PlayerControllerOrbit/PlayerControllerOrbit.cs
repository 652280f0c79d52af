/*
 * Orbit-camera player controller. Awake sets up the view, which adds the orbit camera component,
 * caches the view's animator and subscribes three signal handlers; these rotate the rig, set
 * camera limits or frame the patient's face, and OnDestroy removes them. ResetCamera and Awake
 * share the same lazy view setup, so whichever runs first calls Init once. Each hand animation
 * method shows the animator object, fires a trigger, waits a fixed time and hides the object
 * again.
 */
using System;
using System.Threading;
using Core.PlayerManager;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;

namespace CoreNonVr.PlayerManager.PlayerControllerOrbit
{
    public class PlayerControllerOrbit : PlayerController
    {
        private PlayerControllerViewOrbit _view;
        private Animator _animator;

        private SetOrbitCameraRotationToLayDownPointSignal _setOrbitCameraRotationToLayDownPointSignal;
        private SetOrbitCameraLimitSignal _setOrbitCameraLimitSignal;
        private CameraLookAtPatientFaceSignal _cameraLookAtPatientFaceSignal;

        private void Awake()
        {
            // Init adds a new orbit camera component, so this check keeps Awake from repeating it
            // after an earlier ResetCamera.
            if (_view == null)
            {
                _view = GetComponent<PlayerControllerViewOrbit>();
                _view.Init();
            }
            _animator = _view.GetPlayerAnimator();

            Signals.Get(out _setOrbitCameraRotationToLayDownPointSignal);
            _setOrbitCameraRotationToLayDownPointSignal.AddListener(SetRotationToLayDownPoint);
            
            Signals.Get(out _setOrbitCameraLimitSignal);
            _setOrbitCameraLimitSignal.AddListener(SetLimits);

            Signals.Get(out _cameraLookAtPatientFaceSignal);
            _cameraLookAtPatientFaceSignal.AddListener(LookAtPatientFace);
            // Set after the subscriptions, so it becomes true only once all three handlers are
            // registered.
            Initialized = true;
        }

        /// <summary>
        /// This can run before Awake, so the view is fetched and initialised here if it is missing.
        /// </summary>
        public void ResetCamera()
        {
            if (_view == null)
            {
                _view = GetComponent<PlayerControllerViewOrbit>();
                _view.Init();
            }
            
            var cam = _view.orbitCamera;
                
            cam.transform.eulerAngles = Vector3.zero;
            cam.transform.localEulerAngles = Vector3.zero;

            if (cam.cameraTarget != null)
            {
                cam.cameraTarget.transform.eulerAngles = Vector3.zero;
                cam.cameraTarget.transform.localEulerAngles = Vector3.zero;
            }
                
            transform.eulerAngles = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;
        }

        public override Camera GetCamera()
        {
            return _view.cam;
        }

        public override Transform GetLookTarget()
        {
            return _view.lookTarget;
        }

        public void SetRotationToLayDownPoint(Vector3 patientLayDownPointEulerAngles)
        {
            transform.eulerAngles = patientLayDownPointEulerAngles;
        }

        private void LookAtPatientFace(Transform target, Transform noseTransform)
        {
            if (target == null || noseTransform == null)
            {
                return;
            }

            var orbitCamera = _view.orbitCamera;
            
            orbitCamera.ResetCameraProperties();

            var distance = 0.3f;
            var rotationOffset = new Vector3(0, 180, 0);
            var targetPosition = target.position;

            // The pose is read from the target's lowercased name. The checks are independent, so a
            // name containing both "stand" and "sit" gets both lifts, 1.8 in total.
            if (target.name.ToLower().Contains("stand"))
            {
                var summand = new Vector3(0, 1.5f, 0);
                targetPosition += summand;
            }

            if (target.name.ToLower().Contains("sit"))
            {
                var summand = new Vector3(0, 0.3f, 0);
                targetPosition += summand;
                distance = 0.8f;
                rotationOffset = new Vector3(10, 180, 0);
            }
            
            float heightDifference;

            // Lying poses copy the target's own rotation onto the camera target and use a fixed
            // height difference of -0.5. Other poses turn the camera target to face straight up
            // and use the nose's height above the lifted target point.
            if (target.name.ToLower().Contains("lay"))
            {
                distance = 0.6f;
                rotationOffset = new Vector3(50, -90, 0);
                heightDifference = -0.5f;

                orbitCamera.cameraTarget.eulerAngles = target.eulerAngles;
                orbitCamera.cameraTarget.position = targetPosition;
            }
            else
            {
                orbitCamera.cameraTarget.rotation = Quaternion.LookRotation(Vector3.up);
                orbitCamera.cameraTarget.position = targetPosition;
                heightDifference = noseTransform.position.y - targetPosition.y;
            }

            // For example, a sitting target with Euler angles (0, 90, 0) gives (10, 270, 0), so
            // SetPosition receives 270 and 10 as its first two arguments.
            var rotation = target.eulerAngles + rotationOffset;

            orbitCamera.SetPosition(rotation.y, rotation.x, target.forward, distance, heightDifference);
        }

        private void SetLimits(SetOrbitCameraLimitSignal.Limit limit, Transform pivot, float? overrideYPos)
        {
            _view.orbitCamera.SetLimits(limit, pivot, overrideYPos);
        }

        public override async UniTask ActivateWashHandsAnimation(CancellationToken token = default)
        {
            _animator.gameObject.SetActive(true);
            _animator.SetTrigger(PerchatkaToObrabotka);
            // The deactivation runs only when the delay completes; a cancelled token ends the
            // method at the await.
            await UniTask.Delay(TimeSpan.FromSeconds(2), cancellationToken: token);
            _animator.gameObject.SetActive(false);
        }

        public override async UniTask ActivateGlovesAnimation(CancellationToken token = default)
        {
            _animator.gameObject.SetActive(true);
            _animator.SetTrigger(ObrabotkaToPerchatka);
            // The material swap happens at once, while the trigger plays, not after the delay.
            _view.ChangeGlovesMaterials();
            await UniTask.Delay(TimeSpan.FromSeconds(2.5), cancellationToken: token);
            _animator.gameObject.SetActive(false);
        }

        public override async UniTask DisposeGlovesAnimation(CancellationToken token = default)
        {
            _animator.gameObject.SetActive(true);
            _animator.SetTrigger(PerchatkaToObrabotka);
            // Restores the materials that the view's Init saved.
            _view.SetupDefaultMaterials();
            await UniTask.Delay(TimeSpan.FromSeconds(2.5), cancellationToken: token);
            _animator.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // The null-conditional calls cover a destroy before Awake, when the signals were never
            // fetched.
            _setOrbitCameraRotationToLayDownPointSignal?.RemoveListener(SetRotationToLayDownPoint);
            _setOrbitCameraLimitSignal?.RemoveListener(SetLimits);
            _cameraLookAtPatientFaceSignal?.RemoveListener(LookAtPatientFace);
        }
    }
}
