/*
 * Base for an orbit camera that circles a centre point which can slide along cameraTarget's
 * forward axis. Each frame the subclass's UpdateInput changes yaw, pitch, slide offset or
 * distance. Update clamps them against the active OrbitCameraLimit, builds the new position and
 * sphere-casts toward it; on a hit it restores the previous angles and undoes the move instead of
 * applying it. SetLimits switches the limit set and places centre and camera for a pose, while two
 * signals subscribed in Start feed the lay-down state and the keyboard switch that subclasses
 * read.
 */
using System;
using Core.Signals;
using Supyrb;
using JetBrains.Annotations;
using UnityEngine;

namespace CoreNonVr.PlayerManager.PlayerControllerOrbit {
  public abstract class OrbitCamera : MonoBehaviour {
    protected Dragging dragging;
    protected const float Speed = 300f;

    [NotNull]
    protected OrbitCameraLimit Limit = OrbitCameraLimit.GetStandSitPoseLimit();
    
    public Transform cameraTarget;

    [CanBeNull]
    private Core.Signals.SetOrbitCameraLimitSignal.Limit? _lastPoseLimit = null;

    protected float Sensitivity;
    
    protected bool IsPatientLayDown;
    protected bool KeyboardControlEnabled { get; private set; } = true;
    
    private PatientLayDownSignal _patientLayDownSignal;
    private ToggleKeyboardControlForOrbitCamera _toggleKeyboardControlForOrbitCamera;
    
    protected float CurrentX;
    protected float CurrentY;

    protected bool LastMovementIsTranslation;
    protected float CameraTargetTranslation;

    /// <summary>
    /// The orbit centre: cameraTarget's position slid along its forward axis by
    /// CameraTargetTranslation.
    /// </summary>
    private Vector3 CameraTargetPosition => cameraTarget.position + cameraTarget.forward * CameraTargetTranslation;

    /// <summary>
    /// Every write goes through SetTargetDistance, which clamps it to the limit's distance range.
    /// </summary>
    protected float TargetDistance { get; private set; }
    
    private void Start() {
      ResetCameraRotation();
      Signals.Get(out _patientLayDownSignal);
      _patientLayDownSignal.AddListener(OnPatientLayDown);
      
      Signals.Get(out _toggleKeyboardControlForOrbitCamera);
      _toggleKeyboardControlForOrbitCamera.AddListener(OnToggleKeyboardControl);
    }
    
    private void OnToggleKeyboardControl(bool enable) {
      KeyboardControlEnabled = enable;
    }
    private void OnPatientLayDown(bool isLayDown) {
      IsPatientLayDown = isLayDown;
    }
    public void Update() {
      // The pre-input angles are kept so a blocked move can be rolled back.
      var cachedCurrentX = CurrentX;
      var cachedCurrentY = CurrentY;
      
      UpdateInput();
      
      // Only pitch is clamped here; yaw is left unbounded.
      CurrentY = Mathf.Clamp(CurrentY, Limit.RotationYMin, Limit.RotationYMax);

      LimitTranslation();
      
      var rotation = Quaternion.Euler(CurrentY, CurrentX, 0);
      var negDistance = rotation * Vector3.back;
      
      _desiredPosition = CameraTargetPosition + negDistance * TargetDistance;

      var directionToTarget = _desiredPosition - transform.position;
      var distanceToTarget = directionToTarget.magnitude;
      var normalizedDirection = directionToTarget.normalized;

      // Casts a 0.1-radius sphere from the current position to the new one against every layer
      // (~0).
      var isBumped = Physics.SphereCast(transform.position, .1f, normalizedDirection, out var sphereHit,
                                        distanceToTarget,
                                        ~0);
      // A hit on a collider named CC_Base_Body does not block; any other hit undoes the move and
      // restores the angles, leaving the camera where it was this frame.
      if (isBumped && sphereHit.collider.name != "CC_Base_Body") {
        CancelMovementOnBump();
        CurrentX = cachedCurrentX;
        CurrentY = cachedCurrentY;
        return;
      }
      
      transform.position = _desiredPosition;
      var directionToTargetCurrent = CameraTargetPosition - transform.position;
      if (directionToTargetCurrent != Vector3.zero)
      {
        // StandSitPose and Front keep world up; for other poses, and while no pose is set, up is
        // taken from the orbit rotation.
        var upDirection = _lastPoseLimit == Core.Signals.SetOrbitCameraLimitSignal.Limit.StandSitPose ||
                          _lastPoseLimit == Core.Signals.SetOrbitCameraLimitSignal.Limit.Front         ? Vector3.up : rotation * Vector3.up;
        
        var targetRotation = Quaternion.LookRotation(directionToTargetCurrent, upDirection);
        transform.rotation = targetRotation;
      }
    }

    protected abstract void UpdateInput();

    private void LimitTranslation() {
      CameraTargetTranslation =
        Mathf.Clamp(CameraTargetTranslation, Limit.MinTranslation, Limit.MaxTranslation);
    }

    private void CancelMovementOnBump() {
      // Undoes whichever kind of move the last input made.
      if (LastMovementIsTranslation) {
        CancelTranslationMovement();
      }
      else {
        CancelSimpleMovement();
      }
    }

    private void CancelTranslationMovement() {
      // Projects the point TargetDistance ahead of the camera onto cameraTarget's forward axis to
      // recover the slide offset, e.g. a point 0.3 along that axis gives an offset of 0.3.
      var cameraPosition = transform.position + transform.forward * TargetDistance;
      CameraTargetTranslation =
        Vector3.Dot(cameraPosition - cameraTarget.position, cameraTarget.forward);
    }

    private void CancelSimpleMovement() {
      // Rebases on the current position and takes its distance to the orbit centre as the new
      // target distance; if clamping changed that distance, the desired point is moved along the
      // same ray to the clamped value.
      _desiredPosition = transform.position;
      var directionToTarget = _desiredPosition - CameraTargetPosition;
      SetTargetDistance(directionToTarget.magnitude);
      if (Mathf.Approximately(TargetDistance, directionToTarget.magnitude) == false) {
        directionToTarget = directionToTarget.normalized * TargetDistance;
        _desiredPosition = CameraTargetPosition + directionToTarget;
      }
    }

    private void OnEnable() {
      _lastPoseLimit = null;
      // Sensitivity is reloaded from player prefs, defaulting to 1 when unset.
      Sensitivity = PlayerPrefs.GetFloat("ORBIT_CAMERA_SENS", 1f);
    }

    private void OnDisable() {
      // Returns centre and camera to the world origin with zero rotation and zero angles, so
      // re-enabling starts from there.
      ResetCameraProperties();
      ResetCameraRotation();
      _lastPoseLimit = null;
    }

    private void ResetCameraRotation() {
      // Re-clamps the distance to the current limit and zeroes yaw and pitch.
      SetTargetDistance(TargetDistance);
      
      transform.Rotate(Vector3.zero, Space.World);
      transform.Rotate(Vector3.zero, Space.Self);
      CurrentX = CurrentY = 0;
    }

    public void ResetCameraProperties() {
      cameraTarget.eulerAngles = Vector3.zero;
      cameraTarget.position = Vector3.zero;
      CameraTargetTranslation = 0;
      var cameraTransform = transform;
      cameraTransform.eulerAngles = Vector3.zero;
      cameraTransform.position = Vector3.zero;
      _desiredPosition = cameraTransform.position;
    }

    public void SetLimits(Core.Signals.SetOrbitCameraLimitSignal.Limit l,
                          [CanBeNull] Transform pivot, 
                          float? overrideYPos) {
      // Every pose except None reads the pivot, so a non-null pivot is required; values outside
      // the enum throw ArgumentOutOfRangeException.
      _lastPoseLimit = l;
      ResetCameraRotation();
      switch (l) {
        case Core.Signals.SetOrbitCameraLimitSignal.Limit.LayDown: {
          Limit = OrbitCameraLimit.GetLayPoseLimit();
          cameraTarget.position = pivot.position;
          cameraTarget.eulerAngles = pivot.eulerAngles;
          // Start angles are the pivot's euler angles offset by 45 pitch and -90 yaw, e.g. a pivot
          // at (0, 30, 0) gives yaw -60 and pitch 45.
          var rotation = pivot.eulerAngles + new Vector3(45, -90, 0);
          SetPosition(rotation.y, rotation.x, pivot.forward);
          break;
        }
        case Core.Signals.SetOrbitCameraLimitSignal.Limit.TableMonitor:
        case Core.Signals.SetOrbitCameraLimitSignal.Limit.TableMonitorOpposite: {
          Limit = OrbitCameraLimit.GetTableModeLimit();
          cameraTarget.position = pivot.position;
          cameraTarget.eulerAngles = pivot.eulerAngles;
          // The opposite side mirrors the yaw offset to +90.
          var xRotation = l == Core.Signals.SetOrbitCameraLimitSignal.Limit.TableMonitorOpposite ? 90f : -90f;
          var rotation = pivot.eulerAngles + new Vector3(45, xRotation, 0);
          SetPosition(rotation.y, rotation.x, pivot.forward);
          break;
        }
        case Core.Signals.SetOrbitCameraLimitSignal.Limit.StandSitPose: {
          Limit = OrbitCameraLimit.GetStandSitPoseLimit();
          // The centre sits 1.5 above the pivot unless overrideYPos sets its height; the target's
          // forward points up, so sliding moves the centre vertically.
          cameraTarget.position = pivot.position + new Vector3(0, 1.5f, 0);
          cameraTarget.rotation = Quaternion.LookRotation(Vector3.up);
          if (overrideYPos != null) {
            cameraTarget.position = new Vector3(cameraTarget.position.x, overrideYPos.Value,
                                                cameraTarget.position.z);
          }
          var rotation = pivot.eulerAngles + new Vector3(0, 180, 0);
          SetPosition(rotation.y, rotation.x, pivot.forward);
          break;
        }
        case Core.Signals.SetOrbitCameraLimitSignal.Limit.Front: {
          Limit = OrbitCameraLimit.GetStandSitPoseLimit();
          // Like StandSitPose, but 0.3 above the pivot and with no height override.
          cameraTarget.position = pivot.position + new Vector3(0, 0.3f, 0);
          cameraTarget.rotation = Quaternion.LookRotation(Vector3.up);
          var rotation = pivot.eulerAngles + new Vector3(0, 180, 0);
          SetPosition(rotation.y, rotation.x, pivot.forward);
          break;
        }
        // None keeps the current limit and placement; only the stored pose and the reset angles
        // change.
        case Core.Signals.SetOrbitCameraLimitSignal.Limit.None:
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(l), l, null);
      }
    }

    private void OnDestroy() {
      _patientLayDownSignal?.RemoveListener(OnPatientLayDown); 
      _toggleKeyboardControlForOrbitCamera?.RemoveListener(OnToggleKeyboardControl);
    }

    protected enum Dragging { No, Yes, UI }

    public void SetTargetDistance(float distance) {
      // With the default limit (0.5..1.4), 2 becomes 1.4 and 0.2 becomes 0.5.
      TargetDistance = Mathf.Clamp(distance, Limit.MinDistance, Limit.MaxDistance);
    }

    private Vector3 _desiredPosition;

    private void SetPosition(float x, float y, Vector3 forward) {
      // Places the camera at the limit's maximum distance with no slide.
      SetPosition(x, y, forward, Limit.MaxDistance, 0);
    }
    
    public void SetPosition(float x, float y, Vector3 forward, float distance, float translation) {
      // Sets angles, distance and slide, then puts the camera along forward from the orbit centre;
      // the next Update moves it onto the orbit given by the new angles.
      CurrentX = x;
      CurrentY = y;
      SetTargetDistance(distance);

      CameraTargetTranslation = translation;
      LimitTranslation();
      transform.position = CameraTargetPosition + forward * TargetDistance;
      _desiredPosition = transform.position;
    }
  }
}
