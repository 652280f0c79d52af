// Stand-in for UnityEngine.UI.Toggle: a plain stand-in written from this program's callers.
// Setting isOn raises onValueChanged when the value changes; in an active ToggleGroup turning one on
// turns the others off. A click or submit flips it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }

        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        private ToggleGroup _group;
        private bool _isOn;

        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                if (_group != null) _group.UnregisterToggle(this);
                _group = value;
                if (_group != null && IsActive()) _group.RegisterToggle(this);
                // Unity's Toggle also replays its transition instantly after a group change; this
                // setter does not.
                if (value != null && _isOn && IsActive()) value.NotifyToggleOn(this);
            }
        }

        public bool isOn { get { return _isOn; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value) return;
            _isOn = value;
            if (_group != null && _group.isActiveAndEnabled && IsActive())
            {
                if (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff))
                {
                    _isOn = true;
                    _group.NotifyToggleOn(this, sendCallback);
                }
            }
            PlayEffect(toggleTransition == ToggleTransition.None);
            if (sendCallback) onValueChanged.Invoke(_isOn);
        }

        private void PlayEffect(bool instant)
        {
            if (graphic == null) return;
            graphic.CrossFadeAlpha(_isOn ? 1f : 0f, instant ? 0f : 0.1f, true);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_group != null)
            {
                _group.RegisterToggle(this);
                if (_isOn) _group.NotifyToggleOn(this);
            }
            PlayEffect(true);
        }

        protected override void OnDisable()
        {
            if (_group != null) _group.UnregisterToggle(this);
            base.OnDisable();
        }
    }
}
