using System;
using UnityEngine;

namespace CoreNonVr.PlayerManager {
  /// <summary>
  /// Walking first-person player: a rigidbody body turned by yaw and a child camera tilted by
  /// pitch. Look comes from the mouse while the cursor is locked, walking from the
  /// Horizontal/Vertical axes; subclasses replace both sources (see FirstPersonControllerTouch).
  /// </summary>
  public class FirstPersonController : MonoBehaviour {
    public Camera    playerCamera;
    public Rigidbody fpsRigidbody;

    [SerializeField] private float mouseSensitivity = 2f;
    [SerializeField] private float minPitch         = -80f;
    [SerializeField] private float maxPitch         = 80f;

    /// <summary>Raised on every physics step in which the player walks.</summary>
    public event Action MoveAction;

    public float WalkSpeed { get; set; } = 1.5f;

    protected Vector2 InputXY;

    private float _pitch;
    private float _yaw;

    protected virtual void Awake() {
      if (fpsRigidbody == null) fpsRigidbody = GetComponent<Rigidbody>();
      if (playerCamera == null) playerCamera = GetComponentInChildren<Camera>(true);
      _yaw = transform.eulerAngles.y;
    }

    protected virtual void Update() {
      if (Cursor.lockState != CursorLockMode.Locked) return;
      RotateViewInternal(new Vector2(-Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X")) * mouseSensitivity);
    }

    protected virtual void FixedUpdate() {
      FixedUpdateInput();
      if (InputXY == Vector2.zero) return;

      var body = fpsRigidbody != null ? fpsRigidbody.transform : transform;
      var forward = new Vector3(body.forward.x, 0f, body.forward.z).normalized;
      var right = new Vector3(body.right.x, 0f, body.right.z).normalized;
      var step = (forward * InputXY.y + right * InputXY.x) * (WalkSpeed * Time.fixedDeltaTime);

      if (fpsRigidbody != null && !fpsRigidbody.isKinematic) fpsRigidbody.MovePosition(fpsRigidbody.position + step);
      else if (fpsRigidbody == null) transform.position += step;
      else return;

      MoveAction?.Invoke();
    }

    /// <summary>Keyboard/gamepad walking; diagonal input is kept to length 1.</summary>
    protected virtual void FixedUpdateInput() {
      InputXY = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
      if (InputXY.magnitude > 1) InputXY.Normalize();
    }

    /// <summary>Turns by a (pitch, yaw) delta in degrees.</summary>
    protected void RotateViewInternal(Vector2 delta) {
      _pitch = Mathf.Clamp(_pitch + delta.x, minPitch, maxPitch);
      _yaw += delta.y;
      ApplyRotation();
    }

    /// <summary>Sets the view to the given euler angles (x pitch, y yaw).</summary>
    public void RotateView(Vector3 eulerAngles) {
      var pitch = eulerAngles.x > 180f ? eulerAngles.x - 360f : eulerAngles.x;
      _pitch = Mathf.Clamp(pitch, minPitch, maxPitch);
      _yaw = eulerAngles.y;
      ApplyRotation();
    }

    private void ApplyRotation() {
      var body = fpsRigidbody != null ? fpsRigidbody.transform : transform;
      body.rotation = Quaternion.Euler(0f, _yaw, 0f);
      if (playerCamera != null) playerCamera.transform.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
    }
  }
}
