// Stand-in for UnityEngine.UI.ScrollRect: a plain stand-in written from this program's callers.
// The normalized positions are kept as set (a change raises onValueChanged); where the content is larger
// than the viewport the content is moved to match. Drags and scrolls move the position by the pointer's
// travel over the hidden part of the content. No inertia or elastic movement runs.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        private Vector2 _normalized = new Vector2(0f, 1f);
        private ScrollRectEvent _onValueChanged = new ScrollRectEvent();
        private bool _dragging;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }

        protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }
        public float verticalNormalizedPosition { get { return _normalized.y; } set { SetNormalizedPosition(value, 1); } }

        // How much of the content lies outside the viewport along an axis (0 when it fits).
        private float Hidden(int axis)
        {
            if (m_Content == null) return 0f;
            // Uses the content and viewport rect sizes directly; Unity measures the content's
            // bounds in viewport space, so content scale counts there.
            float c = axis == 0 ? m_Content.rect.width : m_Content.rect.height;
            float v = axis == 0 ? viewRect.rect.width : viewRect.rect.height;
            return Mathf.Max(0f, c - v);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (Mathf.Abs(_normalized[axis] - value) < 1e-6f) return;
            float old = _normalized[axis];
            _normalized[axis] = value;
            float hidden = Hidden(axis);
            if (hidden > 0f)
            {
                var p = m_Content.anchoredPosition;
                p[axis] -= (value - old) * hidden;
                m_Content.anchoredPosition = p;
            }
            _onValueChanged.Invoke(_normalized);
        }

        private void MoveBy(Vector2 delta)
        {
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !horizontal : !vertical) continue;
                float hidden = Hidden(axis);
                if (hidden <= 0f || delta[axis] == 0f) continue;
                float v = _normalized[axis] - delta[axis] / hidden;
                // Elastic is clamped just like Clamped here, where Unity lets the content
                // overshoot while dragging and springs it back.
                if (movementType != MovementType.Unrestricted) v = Mathf.Clamp01(v);
                SetNormalizedPosition(v, axis);
            }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            _dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!_dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            // Moves by the pointer's screen-space delta on each event; Unity converts the pointer
            // into the viewport's local space and offsets from where the drag began.
            MoveBy(eventData.delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            _dragging = false;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            var d = data.scrollDelta;
            d.y *= -1f;
            if (vertical && !horizontal && Mathf.Abs(d.x) > Mathf.Abs(d.y)) d.y = d.x;
            if (horizontal && !vertical && Mathf.Abs(d.y) > Mathf.Abs(d.x)) d.x = d.y;
            MoveBy(-d * scrollSensitivity);
        }
    }
}
