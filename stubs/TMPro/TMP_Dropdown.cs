// Stand-in for TMPro.TMP_Dropdown: a plain stand-in written from this program's callers.
// Keeps its options and value (clamped to the options); a change raises onValueChanged and the caption
// shows the chosen option. The list is only marked shown or hidden; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public OptionData(string text, Sprite image, Color color) { this.text = text; this.image = image; this.color = color; }

            public string text { get; set; }
            public Sprite image { get; set; }
            public Color color { get; set; } = Color.white;
        }

        [Serializable]
        public class OptionDataList
        {
            public List<OptionData> options { get; set; } = new List<OptionData>();
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        private static readonly OptionData NoOption = new OptionData();

        private OptionDataList _options = new OptionDataList();
        private DropdownEvent _onValueChanged = new DropdownEvent();
        private TMP_Text _captionText;
        private int _value;
        public Image captionImage { get; set; }
        public Graphic placeholder { get; set; }
        public bool IsExpanded { get; private set; }
        public DropdownEvent onValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }

        // With no caption set, a blank label is made under the dropdown (as for a serialized reference left empty).
        public TMP_Text captionText
        {
            get
            {
                // Unlike TMP_Dropdown, which leaves an unset captionText null and skips the
                // caption, this getter creates the label on first read, so RefreshShownValue
                // always has a caption to write.
                if (_captionText == null && this != null)
                {
                    var label = new GameObject("Label");
                    label.transform.SetParent(transform, false);
                    _captionText = label.AddComponent<TextMeshProUGUI>();
                }
                return _captionText;
            }
            set { _captionText = value; RefreshShownValue(); }
        }

        public List<OptionData> options
        {
            get { return _options.options; }
            set
            {
                _options.options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public int value { get { return _value; } set { SetValue(value, true); } }

        public void SetValueWithoutNotify(int input) { SetValue(input, false); }

        private void SetValue(int input, bool sendCallback)
        {
            if (input == _value || options.Count == 0) return;
            _value = Mathf.Clamp(input, placeholder != null ? -1 : 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) _onValueChanged.Invoke(_value);
        }

        public void RefreshShownValue()
        {
            // A value past the end of the list shows a blank caption here, while TMP_Dropdown
            // clamps it and shows the last option: for example, value 3 with two options shows
            // option 1 there.
            var data = _value >= 0 && _value < options.Count ? options[_value] : NoOption;
            var caption = captionText;
            if (caption != null) caption.text = data.text ?? string.Empty;
            if (captionImage != null)
            {
                captionImage.sprite = data.image;
                captionImage.color = data.color;
                captionImage.enabled = data.image != null;
            }
            if (placeholder != null) placeholder.enabled = options.Count == 0 || _value == -1;
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (var s in options) this.options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = placeholder != null ? -1 : 0;
            RefreshShownValue();
        }

        public void Show()
        {
            if (!IsActive() || !IsInteractable() || IsExpanded) return;
            IsExpanded = true;
        }

        /// <summary>
        /// The list closes at once here, while TMP_Dropdown fades it out and IsExpanded stays true
        /// until the list is destroyed.
        /// </summary>
        public void Hide() { IsExpanded = false; }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }

        protected override void OnDisable()
        {
            Hide();
            base.OnDisable();
        }
    }
}
