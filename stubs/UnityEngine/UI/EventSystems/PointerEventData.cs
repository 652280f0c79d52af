// Stand-in for UnityEngine.EventSystems.PointerEventData: a plain stand-in written from this program's callers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            eligibleForClick = false;
            pointerId = -1;
            useDragThreshold = true;
        }

        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }

        private GameObject _pointerPress;

        public GameObject pointerPress
        {
            get { return _pointerPress; }
            set
            {
                if (_pointerPress == value) return;
                lastPress = _pointerPress;
                _pointerPress = value;
            }
        }
        public Camera pressEventCamera { get { return pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null; } }

        public bool IsPointerMoving() { return delta.sqrMagnitude > 0f; }

        /// <summary>
        /// Unity's ToString lists many more fields, one per line.
        /// </summary>
        public override string ToString()
        {
            return "Position: " + position + " delta: " + delta + " button: " + button + " pointerId: " + pointerId
                + " press: " + (pointerPress != null ? pointerPress.name : "null");
        }
    }
}
