// Stand-in for UnityEngine.EventSystems.StandaloneInputModule: a plain stand-in written from this program's
// callers. Each frame it raycasts the mouse and touches through the event system's raycasters and sends
// enter/exit, down/up/click, drag and scroll events, plus update-selected, move, submit and cancel events
// to the selected object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;

        [SerializeField] private string m_HorizontalAxis = "Horizontal";
        [SerializeField] private string m_VerticalAxis = "Vertical";
        [SerializeField] private string m_SubmitButton = "Submit";
        [SerializeField] private string m_CancelButton = "Cancel";
        [SerializeField] private float m_InputActionsPerSecond = 10f;

        private readonly Dictionary<int, PointerEventData> _pointers = new Dictionary<int, PointerEventData>();
        private float _nextMoveTime;

        public override void Process()
        {
            if (!eventSystem.isFocused) return;
            bool usedEvent = SendUpdateEventToSelectedObject();
            if (!ProcessTouchEvents() && input.mousePresent) ProcessMouseEvent();
            if (eventSystem.sendNavigationEvents)
            {
                if (!usedEvent) usedEvent |= SendMoveEventToSelectedObject();
                if (!usedEvent) SendSubmitEventToSelectedObject();
            }
        }

        // Asked at any time, so it raycasts the pointer's current position rather than last frame's.
        public override bool IsPointerOverGameObject(int pointerId)
        {
            // Unity's version does not raycast again; it reports whether the pointer's stored data
            // still has a pointerEnter from when input was last processed.
            if (pointerId < 0) return Target(MakeData(pointerId, input.mousePosition)).gameObject != null;
            for (int i = 0; i < input.touchCount; i++)
            {
                var t = input.GetTouch(i);
                if (t.fingerId == pointerId) return Target(MakeData(pointerId, t.position)).gameObject != null;
            }
            return false;
        }

        private PointerEventData MakeData(int id, Vector2 position)
        {
            return new PointerEventData(eventSystem) { pointerId = id, position = position };
        }

        private RaycastResult Target(PointerEventData data)
        {
            eventSystem.RaycastAll(data, m_RaycastResultCache);
            var hit = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
            return hit;
        }

        private bool ProcessTouchEvents()
        {
            for (int i = 0; i < input.touchCount; i++)
            {
                var t = input.GetTouch(i);
                bool released = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
                ProcessPointer(t.fingerId, t.position, t.phase == TouchPhase.Began, released, Vector2.zero);
                // Unity sends pointerExit to the entered object when a touch is released. Here the
                // data is dropped without an exit event, so that object gets no exit event from
                // this touch.
                if (released) _pointers.Remove(t.fingerId);
            }
            return input.touchCount > 0;
        }

        protected void ProcessMouseEvent()
        {
            // Only the left mouse button is read here, while Unity also processes the right and
            // middle buttons.
            ProcessPointer(kMouseLeftId, input.mousePosition, input.GetMouseButtonDown(0), input.GetMouseButtonUp(0), input.mouseScrollDelta);
        }

        private void ProcessPointer(int id, Vector2 position, bool pressed, bool released, Vector2 scroll)
        {
            if (!_pointers.TryGetValue(id, out var data))
            {
                data = MakeData(id, position);
                _pointers[id] = data;
            }
            data.Reset();
            data.delta = position - data.position;
            data.position = position;
            data.scrollDelta = scroll;
            data.button = PointerEventData.InputButton.Left;
            var hit = Target(data);
            data.pointerCurrentRaycast = hit;
            var target = hit.gameObject;
            HandlePointerExitAndEnter(data, target);

            if (pressed) Press(data, target, hit);
            // Any movement starts a drag here. Unity waits until the pointer has moved past the
            // event system's pixelDragThreshold when useDragThreshold is set.
            if (data.pointerDrag != null && data.IsPointerMoving())
            {
                if (!data.dragging)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                    data.dragging = true;
                    data.eligibleForClick = false;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
            if (released) Release(data, target);
            if (scroll.sqrMagnitude > 0f) ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.scrollHandler);
        }

        private void Press(PointerEventData data, GameObject target, RaycastResult hit)
        {
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.pressPosition = data.position;
            data.pointerPressRaycast = hit;
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, data);
            }
            var pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            if (pressed == null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            float now = Time.unscaledTime;
            data.clickCount = pressed != null && pressed == data.lastPress && now - data.clickTime < 0.3f ? data.clickCount + 1 : 1;
            data.clickTime = now;
            data.pointerPress = pressed;
            data.rawPointerPress = target;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
        }

        private void Release(PointerEventData data, GameObject target)
        {
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            }
            else if (data.pointerDrag != null && data.dragging)
            {
                ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.dropHandler);
            }
            if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            data.dragging = false;
            data.pointerDrag = null;
        }

        protected bool SendUpdateEventToSelectedObject()
        {
            var selected = eventSystem.currentSelectedGameObject;
            if (selected == null) return false;
            var data = GetBaseEventData();
            ExecuteEvents.Execute(selected, data, ExecuteEvents.updateSelectedHandler);
            return data.used;
        }

        // Sends a move while an axis is held, repeating at inputActionsPerSecond.
        protected bool SendMoveEventToSelectedObject()
        {
            var move = new Vector2(input.GetAxisRaw(m_HorizontalAxis), input.GetAxisRaw(m_VerticalAxis));
            if (move.sqrMagnitude < 0.01f)
            {
                _nextMoveTime = 0f;
                return false;
            }
            float now = Time.unscaledTime;
            if (now < _nextMoveTime) return false;
            // Moves repeat at a fixed rate from the first press. Unity waits a longer repeat delay
            // before the second move, and gives no direction for input inside a dead zone.
            _nextMoveTime = now + 1f / Mathf.Max(m_InputActionsPerSecond, 0.001f);
            var data = new AxisEventData(eventSystem) { moveVector = move };
            data.moveDir = Mathf.Abs(move.x) > Mathf.Abs(move.y)
                ? (move.x > 0 ? MoveDirection.Right : MoveDirection.Left)
                : (move.y > 0 ? MoveDirection.Up : MoveDirection.Down);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
            return data.used;
        }

        protected bool SendSubmitEventToSelectedObject()
        {
            var selected = eventSystem.currentSelectedGameObject;
            if (selected == null) return false;
            var data = GetBaseEventData();
            if (input.GetButtonDown(m_SubmitButton)) ExecuteEvents.Execute(selected, data, ExecuteEvents.submitHandler);
            if (input.GetButtonDown(m_CancelButton)) ExecuteEvents.Execute(selected, data, ExecuteEvents.cancelHandler);
            return data.used;
        }
    }
}
