/*
 * Reduces touch input to three values that controllers read: a swipe delta from one finger, and a
 * pan and a pinch value from two. Each LateUpdate picks the case by touch count, and with no
 * touches a right mouse drag stands in for the swipe. Sensitivity scales every value and comes
 * from player prefs on enable or from a signal.
 */
using Core.Signals;
using Supyrb;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CoreNonVr.PlayerManager {
  public class TouchMovementProcessor : MonoBehaviour {
    private const float ZoomCoefficient = 0.1f;
    private const float PanCoefficient  = 0.2f;
    private const float SwipeCoefficient  = 0.02f;
    public  float panningValue;
    public  float zoomingValue;
    public  Vector2 touchDist;
    private bool _swipeStartedOnUI;
    private float _touchSensitivity = 1f;
    private SetTouchProcessorSensSignal _setTouchProcessorSensSignal;
    
    private void Awake() {
      Signals.Get(out _setTouchProcessorSensSignal);
      _setTouchProcessorSensSignal.AddListener(SetTouchSensitivity);
    }
    private void OnEnable() {
      var val = PlayerPrefs.GetFloat("FREE_CAMERA_SENS", 1f);
      SetTouchSensitivity(val);
    }
    private void SetTouchSensitivity(float sensitivity) {
      _touchSensitivity = sensitivity;
    }
    private void LateUpdate() {
      switch (Input.touchCount) {
        case 0:
          if (Input.GetMouseButton(1)) {
            touchDist = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
          }
          else {
            touchDist = Vector2.zero;
          }
          break;
        case 1:
          UpdateSwiping();
          break;
        case 2: {
          var touchZero = Input.GetTouch(0);
          var touchOne = Input.GetTouch(1);
          touchDist = Vector2.zero;
          UpdatePanning(touchZero, touchOne);
          UpdateZooming(touchZero, touchOne);

          break;
        }
      }

      // Pan and pinch survive only while exactly two fingers are down; any other count clears
      // them.
      if (Input.touchCount == 2) {
        return;
      }

      panningValue = 0;
      zoomingValue = 0;
    }

    private void UpdatePanning(Touch a, Touch b) {
      panningValue = 0;
      // Fingers moving the same way pan, using their average horizontal delta negated and scaled;
      // e.g. both moving 10 px right at sensitivity 1 give -2.
      if (Vector2.Dot(a.deltaPosition, b.deltaPosition) <= 0) {
        return;
      }
      var distDelta = (a.deltaPosition + b.deltaPosition) / 2;
      panningValue = -distDelta.x * PanCoefficient * _touchSensitivity;
    }
    private void UpdateZooming(Touch a, Touch b) {
      if (Vector2.Dot(a.deltaPosition, b.deltaPosition) > 0) {
        zoomingValue = 0;
        return;
      }
      // Fingers moving apart or together pinch, using the change in their spread since last frame;
      // e.g. a spread growing from 100 to 120 px gives 2.
      var prevTouchDeltaMag = (a.position - a.deltaPosition - (b.position - b.deltaPosition)).magnitude;
      var touchDeltaMag = (a.position - b.position).magnitude;
      var deltaMagnitudeDiff = touchDeltaMag - prevTouchDeltaMag;
      zoomingValue = deltaMagnitudeDiff * ZoomCoefficient * _touchSensitivity;
    }
    private void UpdateSwiping() {
      var touch = Input.touches[0]; 
      switch (touch.phase) {
        case TouchPhase.Began:
          _swipeStartedOnUI = false;
          if (EventSystem.current == null) {
            return;
          }
          // A swipe that begins over UI is flagged and ignored until the next touch begins;
          // without an EventSystem it is never flagged.
          if(EventSystem.current.IsPointerOverGameObject(touch.fingerId) == false) {
            return;
          }
          _swipeStartedOnUI = true;

          break;
        case TouchPhase.Moved: {
          if (_swipeStartedOnUI == false) {
            touchDist = touch.deltaPosition * SwipeCoefficient * _touchSensitivity;
          }
          break;
        }
        case TouchPhase.Stationary:
        case TouchPhase.Ended:
        default:
          touchDist = Vector2.zero;
          break;
      }
    }
    private void OnDestroy() {
      _setTouchProcessorSensSignal?.RemoveListener(SetTouchSensitivity);
    }
  }
}
