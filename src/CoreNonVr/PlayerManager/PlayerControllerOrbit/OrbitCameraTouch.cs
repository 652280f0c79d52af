/*
 * Drives the orbit camera from touches, and hands frames without touches to the inherited mouse
 * handling. A touch that begins over UI sets dragging to UI, and this method then ignores touches
 * until a touch begins off UI. One moving finger rotates the camera. Two fingers zoom when they
 * move against each other and pan when they move the same way.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CoreNonVr.PlayerManager.PlayerControllerOrbit
{
    public class OrbitCameraTouch : OrbitCameraMouse
    {
        private const float TouchSensitivity = 100f;

        protected override void UpdateInput()
        {
            if (Input.touchCount <= 0)
            {
                base.UpdateInput();
                return;
            }

            foreach (var touch in Input.touches)
            {
                if (touch.phase != TouchPhase.Began) continue;
                // Only the first began touch over UI matters, because the break stops later began
                // touches from overwriting the UI state.
                if (EventSystem.current.IsPointerOverGameObject(touch.fingerId))
                {
                    dragging = Dragging.UI;
                    break;
                }
                dragging = Dragging.Yes;
            }

            if (dragging == Dragging.UI)
            {
                return;
            }

            if (Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    var touch = Input.touches[0];

                    // Deltas are fractions of the screen, so 54 pixels across a 1080-wide screen
                    // is 0.05 before scaling; y is negated and x is dropped when Limit.Rotation is
                    // set.
                    var pos = touch.deltaPosition.x / Screen.width;
                    var posY = touch.deltaPosition.y / Screen.height;

                    var value =
                        new Vector2(Limit.Rotation ? 0f : pos, -posY)
                        * (touch.deltaTime * Speed * TouchSensitivity * Sensitivity);

                    CurrentX += value.x;
                    CurrentY += value.y;

                    LastMovementIsTranslation = false;
                }
            }

            ProcessMultitouch();
        }

        private void ProcessMultitouch()
        {
            if (Input.touchCount != 2) return;

            if (EventSystem.current.IsPointerOverGameObject())
                return;

            var t0 = Input.GetTouch(0);
            var t1 = Input.GetTouch(1);

            ZoomMultitouch(t0, t1);

            PanMultitouch(t0, t1);
        }

        private void ZoomMultitouch(Touch touchA, Touch touchB)
        {
            // A positive dot product means both fingers move the same way, which is a pan.
            // Pinching out grows the distance, so a 100-pixel spread lowers TargetDistance by 0.5
            // times Sensitivity.
            if (Vector2.Dot(touchA.deltaPosition, touchB.deltaPosition) > 0)
                return;

            var prePosTouch0 = touchA.position - touchA.deltaPosition;
            var prePosTouch1 = touchB.position - touchB.deltaPosition;

            var previousDistance = Vector2.Distance(prePosTouch0, prePosTouch1);
            var delta = Vector2.Distance(touchA.position, touchB.position) - previousDistance;

            SetTargetDistance(TargetDistance - delta * 0.005f * Sensitivity);

            LastMovementIsTranslation = false;
        }

        private void PanMultitouch(Touch touchA, Touch touchB)
        {
            if (Vector2.Dot(touchA.deltaPosition, touchB.deltaPosition) <= 0)
                return;

            var pos = (touchA.deltaPosition + touchB.deltaPosition) / 2;

            // Pan speed scales with zoom: at TargetDistance 2 of MaxDistance 4 and Sensitivity 1,
            // each averaged pixel moves 0.002.
            var moveSens = 0.004f * (TargetDistance / Limit.MaxDistance) * Sensitivity;

            if (!Limit.IsBlockAxisX && IsPatientLayDown)
            {
                CameraTargetTranslation += pos.x * moveSens;
            }

            if (Limit.IsBlockAxisZ)
            {
                // Reads the quaternion x component, not an Euler angle; above 0.7 it reverses the
                // sign of the horizontal pan.
                var dotProductY = transform.rotation.x > 0.7f ? -1 : 1;
                CameraTargetTranslation += pos.x * dotProductY * moveSens;
            }
            else
            {
                CameraTargetTranslation -= pos.y * moveSens;
            }

            LastMovementIsTranslation = true;
        }
    }
}
