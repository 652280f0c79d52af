// Stand-in for TMPro.TMP_InputField: a plain stand-in written from this program's callers.
// Keeps its text (cut to characterLimit, filtered by the content type's validation, one line unless
// multi-line) and raises onValueChanged, onSelect, onDeselect, onEndEdit and onSubmit as the field is
// edited, selected, left and submitted. While focused it takes typed characters from Input.inputString
// (backspace deletes, return submits a single-line field). The label shows the text (masked for passwords).
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        private string _text = string.Empty;
        private string _originalText = string.Empty;
        private ContentType _contentType = ContentType.Standard;
        /// <summary>
        /// No member sets this field, so it stays 0 and neither SetText nor typing applies a length
        /// limit; TMP_InputField sets this through its public characterLimit property.
        /// </summary>
        private int _characterLimit;
        private int _caret;
        private int _anchor;
        private bool _activating;

        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }
        /// <summary>
        /// Assigning lineType, inputType or characterValidation here leaves contentType unchanged,
        /// whereas TMP_InputField switches a contentType that fixes that setting to Custom.
        /// </summary>
        public LineType lineType { get; set; } = LineType.SingleLine;
        public InputType inputType { get; set; } = InputType.Standard;
        public CharacterValidation characterValidation { get; set; } = CharacterValidation.None;
        public char asteriskChar { get; set; } = '*';
        public bool readOnly { get; set; }
        public bool onFocusSelectAll { get; set; } = true;
        public bool restoreOriginalTextOnEscape { get; set; } = true;
        public bool isFocused { get; private set; }
        public bool multiLine { get { return lineType != LineType.SingleLine; } }
        public bool wasCanceled { get; private set; }

        public string text { get { return _text; } set { SetText(value, true); } }

        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        // The content type sets the line type, input type and validation, as in the inspector.
        public ContentType contentType
        {
            get { return _contentType; }
            set
            {
                _contentType = value;
                switch (value)
                {
                    case ContentType.Standard: inputType = InputType.Standard; characterValidation = CharacterValidation.None; break;
                    case ContentType.Autocorrected: inputType = InputType.AutoCorrect; characterValidation = CharacterValidation.None; break;
                    case ContentType.IntegerNumber: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Integer; break;
                    case ContentType.DecimalNumber: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Decimal; break;
                    case ContentType.Alphanumeric: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Alphanumeric; break;
                    case ContentType.Name: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Name; break;
                    case ContentType.EmailAddress: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.EmailAddress; break;
                    case ContentType.Password: lineType = LineType.SingleLine; inputType = InputType.Password; characterValidation = CharacterValidation.None; break;
                    case ContentType.Pin: lineType = LineType.SingleLine; inputType = InputType.Password; characterValidation = CharacterValidation.Digit; break;
                }
                UpdateLabel();
            }
        }

        private void SetText(string value, bool sendCallback)
        {
            value = (value ?? string.Empty).Replace("\0", string.Empty);
            if (!multiLine) value = value.Replace("\r", string.Empty).Replace("\n", string.Empty);
            if (characterValidation != CharacterValidation.None)
            {
                var sb = new StringBuilder();
                foreach (char c in value)
                {
                    char ok = Validate(sb.ToString(), sb.Length, c);
                    if (ok != '\0') sb.Append(ok);
                }
                value = sb.ToString();
            }
            if (_characterLimit > 0 && value.Length > _characterLimit) value = value.Substring(0, _characterLimit);
            if (_text == value) return;
            _text = value;
            _caret = Math.Min(_caret, _text.Length);
            _anchor = Math.Min(_anchor, _text.Length);
            UpdateLabel();
            if (sendCallback) onValueChanged.Invoke(_text);
        }

        // Returns the character to insert, or '\0' to reject it, by the field's validation.
        protected char Validate(string text, int pos, char ch)
        {
            switch (characterValidation)
            {
                case CharacterValidation.Digit:
                    return char.IsDigit(ch) ? ch : '\0';
                case CharacterValidation.Integer:
                    if (char.IsDigit(ch)) return ch;
                    return ch == '-' && pos == 0 && !text.Contains("-") ? ch : '\0';
                case CharacterValidation.Decimal:
                    if (char.IsDigit(ch)) return ch;
                    if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                    return (ch == '.' || ch == ',') && !text.Contains(".") && !text.Contains(",") ? ch : '\0';
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : '\0';
                case CharacterValidation.Name:
                    if (char.IsLetter(ch)) return pos == 0 || text[pos - 1] == ' ' ? char.ToUpperInvariant(ch) : char.ToLowerInvariant(ch);
                    return (ch == ' ' || ch == '\'') && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'' ? ch : '\0';
                case CharacterValidation.EmailAddress:
                    if (char.IsLetterOrDigit(ch) && ch < 128) return ch;
                    if (ch == '@') return text.Contains("@") ? '\0' : ch;
                    return "!#$%&'*+-/=?^_`{|}~.".IndexOf(ch) >= 0 && !(ch == '.' && pos > 0 && text[pos - 1] == '.') ? ch : '\0';
                case CharacterValidation.CustomValidator:
                    return onValidateInput != null ? onValidateInput(text, pos, ch) : ch;
                default:
                    return ch;
            }
        }

        public void ForceLabelUpdate() { UpdateLabel(); }

        private void UpdateLabel()
        {
            if (textComponent != null)
            {
                textComponent.text = inputType == InputType.Password ? new string(asteriskChar, _text.Length) : _text;
            }
            if (placeholder != null) placeholder.enabled = string.IsNullOrEmpty(_text);
        }

        public void ActivateInputField()
        {
            // Focus starts at once here, so isFocused is already true when this returns;
            // TMP_InputField only marks the field and focuses it in its next LateUpdate.
            if (_activating || !IsActive() || !IsInteractable()) return;
            _activating = true;
            try
            {
                var es = EventSystem.current;
                if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
                if (isFocused) return;
                isFocused = true;
                wasCanceled = false;
                _originalText = _text;
                if (onFocusSelectAll)
                {
                    _anchor = 0;
                    _caret = _text.Length;
                }
                else
                {
                    _caret = _anchor = _text.Length;
                }
            }
            finally
            {
                _activating = false;
            }
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            if (clearSelection) _anchor = _caret;
            onEndEdit.Invoke(_text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(_text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            onDeselect.Invoke(_text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused)
            {
                ActivateInputField();
                return;
            }
            onSubmit.Invoke(_text);
            DeactivateInputField();
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            if (!isFocused) return;
            wasCanceled = true;
            if (restoreOriginalTextOnEscape) text = _originalText;
            DeactivateInputField();
        }

        // Typing: the characters of this frame's Input.inputString, at the caret (replacing a selection).
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!isFocused || readOnly) return;
            string typed = Input.inputString;
            if (string.IsNullOrEmpty(typed)) return;
            // Only backspace and return act as keys here, so the caret cannot be moved and nothing
            // is copied or pasted, unlike TMP_InputField, which handles arrow keys, Delete and
            // clipboard shortcuts.
            foreach (char c in typed)
            {
                if (c == '\b')
                {
                    if (_anchor != _caret) DeleteSelection();
                    else if (_caret > 0)
                    {
                        int at = _caret - 1;
                        _caret = _anchor = at;
                        text = _text.Remove(at, 1);
                    }
                }
                else if ((c == '\n' || c == '\r') && lineType != LineType.MultiLineNewline)
                {
                    onSubmit.Invoke(_text);
                    DeactivateInputField();
                    break;
                }
                else
                {
                    if (_anchor != _caret) DeleteSelection();
                    char ok = characterValidation == CharacterValidation.None ? c : Validate(_text, _caret, c);
                    if (onValidateInput != null && characterValidation != CharacterValidation.CustomValidator) ok = onValidateInput(_text, _caret, ok);
                    if (ok == '\0' || (_characterLimit > 0 && _text.Length >= _characterLimit)) continue;
                    int at = _caret;
                    _text = _text.Insert(at, ok.ToString());
                    _caret = _anchor = at + 1;
                    UpdateLabel();
                    onValueChanged.Invoke(_text);
                }
            }
            eventData.Use();
        }

        private void DeleteSelection()
        {
            int start = Math.Min(_anchor, _caret), len = Math.Abs(_anchor - _caret);
            _caret = _anchor = start;
            text = _text.Remove(start, len);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
