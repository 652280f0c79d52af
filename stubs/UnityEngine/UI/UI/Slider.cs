// Stand-in for UnityEngine.UI.Slider: a plain stand-in written from this program's callers.
// The value is clamped to [minValue, maxValue] (and rounded with wholeNumbers); a change raises
// onValueChanged. A press or drag sets the value from the pointer's place along the slider's rect.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }
        private Direction _direction = Direction.LeftToRight;
        private float _minValue;
        private float _maxValue = 1f;
        /// <summary>
        /// No member sets _direction or _wholeNumbers in this stub, so they stay LeftToRight and
        /// false; Unity's Slider exposes both as settable properties.
        /// </summary>
        private bool _wholeNumbers;
        private float _value;
        private SliderEvent _onValueChanged = new SliderEvent();
        public float minValue { get { return _minValue; } set { _minValue = value; Set(_value, true); } }
        public float maxValue { get { return _maxValue; } set { _maxValue = value; Set(_value, true); } }
        public SliderEvent onValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }

        public virtual float value
        {
            get { return _wholeNumbers ? Mathf.Round(_value) : _value; }
            set { Set(value, true); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(_minValue, _maxValue) ? 0f : Mathf.InverseLerp(_minValue, _maxValue, value); }
            set { this.value = Mathf.Lerp(_minValue, _maxValue, value); }
        }

        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        private float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, _minValue, _maxValue);
            return _wholeNumbers ? Mathf.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (_value == newValue) return;
            _value = newValue;
            if (sendCallback) _onValueChanged.Invoke(newValue);
        }

        private bool Vertical { get { return _direction == Direction.BottomToTop || _direction == Direction.TopToBottom; } }
        private bool Reversed { get { return _direction == Direction.RightToLeft || _direction == Direction.TopToBottom; } }

        private bool MayDrag(PointerEventData eventData)
        {
            return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
        }

        // Sets the value from where the pointer lies along the slider's own rect.
        private void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            // Unity measures the pointer against the fill or handle container and keeps a pressed
            // handle's offset; this stub uses the slider's own rect and no offset.
            var rt = rectTransform;
            var r = rt.rect;
            float size = Vertical ? r.height : r.width;
            if (size <= 0f) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, cam, out var local)) return;
            float t = Mathf.Clamp01(Vertical ? (local.y - r.yMin) / size : (local.x - r.xMin) / size);
            normalizedValue = Reversed ? 1f - t : t;
        }

        private RectTransform rectTransform { get { return (RectTransform)transform; } }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            UpdateDrag(eventData, eventData.pressEventCamera);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            UpdateDrag(eventData, eventData.pressEventCamera);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            float step = _wholeNumbers ? 1f : (_maxValue - _minValue) * 0.1f;
            int sign = 0;
            if (Vertical && (eventData.moveDir == MoveDirection.Up || eventData.moveDir == MoveDirection.Down)) sign = eventData.moveDir == MoveDirection.Up ? 1 : -1;
            if (!Vertical && (eventData.moveDir == MoveDirection.Left || eventData.moveDir == MoveDirection.Right)) sign = eventData.moveDir == MoveDirection.Right ? 1 : -1;
            if (sign == 0)
            {
                base.OnMove(eventData);
                return;
            }
            // Unity steps the value only when no selectable lies that way and navigates otherwise;
            // here an arrow along the axis always steps.
            Set(value + (Reversed ? -sign : sign) * step, true);
        }
    }
}
