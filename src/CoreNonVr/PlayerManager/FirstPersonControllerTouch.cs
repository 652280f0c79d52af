/*
 * Feeds touch input into the first-person controller: each frame the processor's swipe delta turns
 * the view, and each physics step its pan and pinch values set movement.
 */
using CoreNonVr.PlayerManager.Joystick;
using UnityEngine;

namespace CoreNonVr.PlayerManager {
  public class FirstPersonControllerTouch : FirstPersonController {
    public FixedJoystick        leftJoystick;
    public TouchMovementProcessor touchMovementProcessor;

    private void Start() {
      WalkSpeed = 2f;
    }

    protected override void Update() {
      var dist = new Vector2(-touchMovementProcessor.touchDist.y,
                             touchMovementProcessor.touchDist.x);
      RotateViewInternal(dist);
    }

    protected override void FixedUpdateInput() {
      if (touchMovementProcessor != null) {
        InputXY = new Vector2(touchMovementProcessor.panningValue, touchMovementProcessor.zoomingValue);
      }

      // The joystick is read only when gestures produced no movement, so a pan or pinch overrides
      // it; its vector is capped at length 1.
      if (leftJoystick != null &&  InputXY == Vector2.zero) {
        InputXY = new Vector2(leftJoystick.Horizontal, leftJoystick.Vertical);
        if (InputXY.magnitude > 1) {
          InputXY.Normalize();
        }
      }
    }
  }
}
