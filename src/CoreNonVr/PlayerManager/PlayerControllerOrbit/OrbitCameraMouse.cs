/*
 * Turns mouse and keyboard input into orbit moves for the base camera. Right-drag slides the orbit
 * centre, left-drag or A/D changes the angles, and scroll or W/S changes the distance. Each move
 * records whether it was a slide, so a blocked frame can be undone the right way. Drags that start
 * over UI are ignored until the buttons are released.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CoreNonVr.PlayerManager.PlayerControllerOrbit
{
    public class OrbitCameraMouse : OrbitCamera
    {
        private const string MouseAxisX = "Mouse X";
        private const string MouseAxisY = "Mouse Y";
        private const string MouseScrollWheel = "Mouse ScrollWheel";

        private bool IsPointerOverUI() {
            // Releasing either button ends a drag, and pressing one over UI marks the drag as UI.
            // Returns true over UI when no drag is active, for the whole of a UI-started drag, and
            // whenever there is no EventSystem.
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1)) {
                dragging = Dragging.No;
            }
            if (EventSystem.current == null) {
                return true;
            }
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
                dragging = EventSystem.current.IsPointerOverGameObject() ? Dragging.UI : Dragging.Yes;
            }
            return EventSystem.current.IsPointerOverGameObject() && dragging == Dragging.No ||
                   dragging                                                  == Dragging.UI;
        }

        protected override void UpdateInput() {
            var pointerOverUI = IsPointerOverUI();
            // The right button wins: a slide returns early, so no rotation or zoom happens in the
            // same frame.
            if (Input.GetMouseButton(1) && !pointerOverUI) {
                
                if (Limit.IsBlockAxisX == false && IsPatientLayDown) {
                    CameraTargetTranslation += Input.GetAxis(MouseAxisX) * 0.1f;
                }
                    
                if (Limit.IsBlockAxisZ && IsPatientLayDown) {
                    var sign = transform.rotation.x > Limit.MaxTranslation ? -1 : 1;
                    CameraTargetTranslation += Input.GetAxis(MouseAxisX) * 5 * sign * 0.01f;
                }
                else {
                    CameraTargetTranslation -= Input.GetAxis(MouseAxisY) * 0.1f;
                }
                LastMovementIsTranslation = true;
                return;
            }

            if (Input.GetMouseButton(0) && !pointerOverUI) {
                // With Limit.Rotation the horizontal drag is zeroed, so only pitch changes.
                var x = Limit.Rotation ? 0 :
                            Input.GetAxis(MouseAxisX) * Time.deltaTime * Speed;
                CurrentX += x;
                var y = Input.GetAxis(MouseAxisY) * Time.deltaTime * Speed;
                CurrentY -= y;
                LastMovementIsTranslation = false;
            }
            
            if (!IsPatientLayDown) {
                if (!Limit.Rotation &&
                    (GetKey(KeyCode.A) ||
                    GetKey(KeyCode.D))) {
                    // Each held frame adds 0.25 degrees (0.75 with Shift) plus the mouse X delta;
                    // A turns one way and D the other.
                    var x = Input.GetAxis(MouseAxisX) +
                            (GetKey(KeyCode.A) ? 1 : -1) * (0.25f *
                                                            (GetKey(KeyCode.LeftShift)
                                                                 ? 3
                                                                 : 1));
                    CurrentX += x;
                    LastMovementIsTranslation = false;
                }
            }

            if (EventSystem.current != null && !EventSystem.current.IsPointerOverGameObject()) {
                var scrollWheel = Input.GetAxis(MouseScrollWheel);
                if (scrollWheel != 0) {
                    // A scroll of 0.1 brings the camera 0.2 closer, clamped by the limit.
                    SetTargetDistance(TargetDistance - scrollWheel *2);
                    LastMovementIsTranslation = false;
                }
            }

            if (GetKey(KeyCode.W)) {
                SetTargetDistance(TargetDistance - 0.01f);
                LastMovementIsTranslation = false;
            }
            
            if (GetKey(KeyCode.S)) {
                SetTargetDistance(TargetDistance + 0.01f);
                LastMovementIsTranslation = false;
            }
        }

        private bool GetKey(KeyCode key) {
            // Keys count only while keyboard control is enabled by its signal.
            return KeyboardControlEnabled && Input.GetKey(key);
        }
    }
}
