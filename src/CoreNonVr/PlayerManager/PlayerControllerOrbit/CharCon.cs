/*
 * Moves a physics-driven camera body on an orbit around a target. Update turns mouse orbit and
 * scroll input into yaw, pitch and a smoothed distance, and from them a desired position.
 * FixedUpdate then pushes the Rigidbody toward that point with a force, caps its speed and turns
 * it to face the target. A sphere cast along the path stops the motion when something on the
 * collision layers is in the way, and SetDesiredPosition resyncs the orbit angles to where the
 * body stopped. Both update loops do nothing while the target is unset.
 */
using UnityEngine;

namespace CoreNonVr.PlayerManager.PlayerControllerOrbit
{
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(Collider))]
    public class CharCon : MonoBehaviour
    {
        [Header("Target")]
        public Transform target;

        [Header("Orbit Settings")]
        public float distance = 10f;
        public float minDistance = 2f;
        public float maxDistance = 20f;

        [Header("Rotation Settings")]
        public float rotationSpeed = 100f;
        public float minVerticalAngle = -80f;
        public float maxVerticalAngle = 80f;

        [Header("Zoom Settings")]
        public float zoomSpeed = 2f;
        public float smoothTime = 0.3f;
        
        [Header("Input Settings")]
        public KeyCode orbitKey = KeyCode.Mouse1;

        [Header("Physics Settings")]
        public float cameraRadius = 0.5f;
        public LayerMask collisionLayers = -1;
        public bool useSphericalCollision = true;

        [Header("Movement Settings")]
        public float moveForce = 1000f;
        public float maxVelocity = 10f;
        public float positionDamping = 5f;
        public float collisionDrag = 50f;

        private float _currentX;
        private float _currentY;
        private float _currentDistance;
        private float _targetDistance;
        private Vector3 _desiredPosition;
        private bool _isBlocked;
        private Vector3 _blockedDirection = Vector3.zero;
        private Rigidbody _rb;
        private Collider _cameraCollider;

        private void Start()
        {
            // Prepares the body for force-driven movement without gravity, swaps the collider to
            // match the settings, and seeds yaw, pitch and distance from the current pose so the
            // first frame does not jump.
            _rb = GetComponent<Rigidbody>();
            _cameraCollider = GetComponent<Collider>();
            GetComponent<Camera>();

            _rb.useGravity = false;
            _rb.linearDamping = positionDamping;
            _rb.angularDamping = 5f;

            SetupCollider();

            var angles = transform.eulerAngles;
            _currentX = angles.y;
            // DeltaAngle maps euler x from 0..360 into -180..180, e.g. 350 becomes -10, so it can
            // be clamped against the vertical limits.
            _currentY = Mathf.DeltaAngle(0f, angles.x);

            if (target != null)
            {
                // With a target, the starting distance is the actual one rather than the
                // configured distance, and it is not clamped here.
                _currentDistance = Vector3.Distance(transform.position, target.position);
                _targetDistance = _currentDistance;
            }
            else
            {
                _currentDistance = distance;
                _targetDistance = distance;
            }

            UpdateDesiredPosition();
        }

        private void SetupCollider()
        {
            // Ensures the collider is a sphere or a capsule of cameraRadius, destroying a collider
            // of the other kind first so the GetComponent check below no longer finds it.
            if (useSphericalCollision)
            {
                if (_cameraCollider != null && !(_cameraCollider is SphereCollider))
                {
                    DestroyImmediate(_cameraCollider);
                }

                if (GetComponent<SphereCollider>() == null)
                {
                    _cameraCollider = gameObject.AddComponent<SphereCollider>();
                }

                var sphere = (SphereCollider)_cameraCollider;
                sphere.radius = cameraRadius;
                sphere.isTrigger = false;
            }
            else
            {
                if (_cameraCollider != null && !(_cameraCollider is CapsuleCollider))
                {
                    DestroyImmediate(_cameraCollider);
                }

                if (GetComponent<CapsuleCollider>() == null)
                {
                    _cameraCollider = gameObject.AddComponent<CapsuleCollider>();
                }

                var capsule = (CapsuleCollider)_cameraCollider;
                capsule.radius = cameraRadius;
                // A height of twice the radius makes the capsule the same shape as a sphere of
                // that radius.
                capsule.height = cameraRadius * 2f;
                capsule.isTrigger = false;
            }
        }

        private void Update()
        {
            if (target == null)
            {
                return;
            }

            // Input and the desired position are computed once per rendered frame; forces are
            // applied separately in FixedUpdate.
            HandleInput();
            UpdateDesiredPosition();
        }

        private void FixedUpdate()
        {
            if (target == null)
            {
                return;
            }

            ApplyMovementForces();
            LimitVelocity();
            UpdateCameraRotation();
        }

        private void HandleInput()
        {
            // Yaw and pitch change only while orbitKey is held, and pitch stays within
            // minVerticalAngle..maxVerticalAngle.
            if (Input.GetKey(orbitKey))
            {
                float mouseX = Input.GetAxis("Mouse X");
                float mouseY = Input.GetAxis("Mouse Y");

                _currentX += mouseX * rotationSpeed * Time.deltaTime;
                // Subtracted, so pushing the mouse up lowers the pitch angle.
                _currentY -= mouseY * rotationSpeed * Time.deltaTime;
                _currentY = Mathf.Clamp(_currentY, minVerticalAngle, maxVerticalAngle);
            }

            float scrollWheel = Input.GetAxis("Mouse ScrollWheel");
            if (scrollWheel != 0f)
            {
                // Scrolling forward shrinks the target distance: with zoomSpeed 2 a scroll of 0.1
                // brings it 0.2 closer, clamped to minDistance..maxDistance.
                _targetDistance -= scrollWheel * zoomSpeed;
                _targetDistance = Mathf.Clamp(_targetDistance, minDistance, maxDistance);
            }

            // Eases the current distance toward the target; with smoothTime 0.3 and a 1/60 s frame
            // it covers about 5.6% of the gap per frame. A smoothTime of zero gives an infinite
            // factor, which Lerp clamps to 1.
            _currentDistance = Mathf.Lerp(_currentDistance, _targetDistance, Time.deltaTime / smoothTime);
        }

        private void UpdateDesiredPosition()
        {
            // Rotates the back vector by pitch then yaw and scales it by the distance; e.g. pitch
            // 0, yaw 0, distance 10 puts the point 10 units along -z from the target.
            Quaternion rotation = Quaternion.Euler(_currentY, _currentX, 0);
            Vector3 negDistance = rotation * Vector3.back;
            _desiredPosition = target.position + negDistance * _currentDistance;
        }

        private void ApplyMovementForces()
        {
            // On a hit, the desired point is reset to the body's own position, velocity toward the
            // obstacle is removed and damping rises to collisionDrag, so the body stops short;
            // otherwise damping returns to positionDamping and a force proportional to the
            // remaining offset pulls it on.
            _isBlocked = false;

            Vector3 directionToTarget = _desiredPosition - transform.position;
            float distanceToTarget = directionToTarget.magnitude;

            // Below 0.01 units the cast is skipped, but the force step below still runs.
            if (distanceToTarget > 0.01f)
            {
                Vector3 normalizedDirection = directionToTarget.normalized;

                // The cast uses 90% of the collider radius, so it is slightly narrower than the
                // body itself.
                if (Physics.SphereCast(
                        transform.position,
                        cameraRadius * 0.9f,
                        normalizedDirection,
                        out RaycastHit sphereHit,
                        distanceToTarget,
                        collisionLayers))
                {
                    _isBlocked = true;

                    // SetDesiredPosition also rewrites yaw, pitch and distance from this position,
                    // so the next Update builds the desired point from where the body stopped
                    // instead of aiming at the obstacle again.
                    SetDesiredPosition(_rb.position);
                    _blockedDirection = normalizedDirection;

                    // Only the velocity component along the blocked direction is removed; sideways
                    // motion is kept.
                    Vector3 velocityInBlockedDirection = Vector3.Project(_rb.linearVelocity, _blockedDirection);
                    _rb.linearVelocity -= velocityInBlockedDirection;

                    _rb.linearDamping = collisionDrag;
                    return;
                }
                else
                {
                    _rb.linearDamping = positionDamping;
                }
            }
            else
            {
                _rb.linearDamping = positionDamping;
            }

            // The force grows linearly with the offset: 2 units with moveForce 1000 and a 0.02 s
            // step gives a force of 40.
            Vector3 force = (_desiredPosition - transform.position) * (moveForce * Time.fixedDeltaTime);

            _rb.AddForce(force, ForceMode.Force);
        }

        private void LimitVelocity()
        {
            // Rescales the velocity while keeping its direction, e.g. a speed of 15 with
            // maxVelocity 10 becomes 10.
            if (_rb.linearVelocity.magnitude > maxVelocity)
            {
                _rb.linearVelocity = _rb.linearVelocity.normalized * maxVelocity;
            }
        }

        private void UpdateCameraRotation()
        {
            // Turns by a fixedDeltaTime*10 fraction of the remaining angle each step, e.g. 0.2 at
            // a 0.02 s step; a zero direction, when the body sits on the target, is skipped
            // because LookRotation needs a nonzero vector.
            Vector3 directionToTarget = (target.position - transform.position).normalized;
            if (directionToTarget != Vector3.zero)
            {
                Quaternion targetRotation = Quaternion.LookRotation(directionToTarget);
                transform.rotation =
                    Quaternion.Slerp(transform.rotation, targetRotation, Time.fixedDeltaTime * 10f);
            }
        }

        #region debug
        
        /// <summary>
        /// Editor-only view of the orbit radius, the line to the target, the desired point (red
        /// when blocked) and the blocked direction.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (target == null)
            {
                return;
            }

            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(target.position, _currentDistance);

            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, target.position);

            Gizmos.color = _isBlocked ? Color.red : Color.green;
            Gizmos.DrawWireSphere(_desiredPosition, 0.5f);
            if (_isBlocked)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawRay(transform.position, _blockedDirection * 2f);
            }
        }
        #endregion
        
        /// <summary>
        /// Установить новую желаемую позицию камеры с синхронизацией углов поворота и дистанции
        /// </summary>
        /// <param name="newDesiredPosition"> Новая позиция камеры </param>
        public void SetDesiredPosition(Vector3 newDesiredPosition)
        {
            // Without a target no angles can be derived, so the call is ignored.
            if (target == null) return;
            
            _desiredPosition = newDesiredPosition;
            
            var directionToTarget = _desiredPosition - target.position;
            _currentDistance = directionToTarget.magnitude;
            _targetDistance = _currentDistance;
            
            // The distance is clamped and, if that changed it, the point is moved along the same
            // ray; e.g. a point 25 units away with maxDistance 20 is pulled in to 20.
            _currentDistance = Mathf.Clamp(_currentDistance, minDistance, maxDistance);
            _targetDistance = _currentDistance;
            
            if (_currentDistance != directionToTarget.magnitude)
            {
                directionToTarget = directionToTarget.normalized * _currentDistance;
                _desiredPosition = target.position + directionToTarget;
            }
            
            
            if (directionToTarget.magnitude > 0.001f)
            {
                directionToTarget = directionToTarget.normalized;
                
                // Yaw is recovered from the target-to-point direction; +180 accounts for the orbit
                // using the back vector. A point straight along -z gives atan2(0,-1) = 180, plus
                // 180 = 360, the same heading as yaw 0.
                _currentX = Mathf.Atan2(directionToTarget.x, directionToTarget.z) * Mathf.Rad2Deg + 180f;
                
                var horizontalMagnitude = Mathf.Sqrt(
                    directionToTarget.x * directionToTarget.x + directionToTarget.z * directionToTarget.z);
                // Elevation above the horizontal plane, positive when the point is above the
                // target, matching the sign UpdateDesiredPosition uses.
                _currentY = Mathf.Atan2(directionToTarget.y, horizontalMagnitude) * Mathf.Rad2Deg;

                _currentY = Mathf.Clamp(_currentY, minVerticalAngle, maxVerticalAngle);
                // Only when pitch hit a limit is the point rebuilt from the clamped angles, so it
                // lies on the allowed cone at the same distance.
                if (_currentY == minVerticalAngle || _currentY == maxVerticalAngle)
                {
                    var correctedRotation = Quaternion.Euler(_currentY, _currentX, 0);
                    var correctedDirection = correctedRotation * Vector3.back;
                    _desiredPosition = target.position + correctedDirection * _currentDistance;
                }
                Debug.Log($"{_currentX} {_currentY}");
            }
        }
    }
}
