/*
 * A checkbox button that shows its marked state through the icon sprite. A press flips the mark
 * and calls OnPress. When the button is marked and may not be unchecked, a press does nothing.
 * Disabling tints the button and blocks clicks, and enabling restores the color captured in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Core.Skin;

namespace Core.Diagnostic.ScenarioUI.Components.General
{
    public class CheckBoxButton : MonoBehaviour
    {
        [SerializeField]
        private Button _button;
        public Image icon;
        public TextMeshProUGUI label;
        private bool _isDisabled;

        [SerializeField]
        private Sprite _uncheckedSprite;
        [SerializeField]
        private Sprite _checkedSprite;

        private Action _onPress;
        private Color _defaultColor;

        private bool _isMarked = true;
        private bool _isCanBeUnchecked = true;
        private object _value;

        public bool IsDisabled
        {
            get => _isDisabled;
        }

        public Action OnPress
        {
            get => _onPress;
            set => _onPress = value;
        }
        
        public bool IsMarked
        {
            get => _isMarked;
            set => _isMarked = value;
        }
        
        public bool IsCanBeUnchecked
        {
            get => _isCanBeUnchecked;
            set => _isCanBeUnchecked = value;
        }
        
        public object Value
        {
            get => _value;
            set => _value = value;
        }

        private void Awake()
        {
            _button.onClick.AddListener(() => { Pressed(); });
            // The authored button color is kept so SetDisabled(false) can restore it.
            _defaultColor = _button.image.color;
        }

        public void SetText(string text)
        {
            label.text = text;
        }
        
        public string GetText()
        {
            return label.text;
        }
        
        /// <summary>
        /// This sets the state directly. It ignores the disabled flag and IsCanBeUnchecked and does
        /// not call OnPress.
        /// </summary>
        public void SetUnchecked(bool val)
        {
            _isMarked = !val;

            if (val)
            {
                icon.sprite = _uncheckedSprite;
            }
            else
            {
                icon.sprite = _checkedSprite;
            }
        }

        public void Enable()
        {
            _isDisabled = false;
            SetDisabled(false);
        }

        public void Disable()
        {
            _isDisabled = true;
            SetDisabled(true);
        }

        /// <summary>
        /// If marked but it cannot be unchecked, the press is dropped silently and OnPress does not
        /// run.
        /// </summary>
        private void Pressed()
        {
            if (_isDisabled)
            {
                return;
            }

            if (_isMarked)
            {
                if (_isCanBeUnchecked)
                {
                    _isMarked = false;
                    icon.sprite = _uncheckedSprite;
                    OnPress?.Invoke();
                }
            }
            else
            {
                _isMarked = true;
                icon.sprite = _checkedSprite;
                OnPress?.Invoke();
            }
        }

        /// <summary>
        /// Only the tint and clickability change. The icon still shows the current mark.
        /// </summary>
        private void SetDisabled(bool val)
        {
            _button.enabled = !val;

            if (val)
            {
                _button.image.color = DiagnosticController.DisabledColor;
            }
            else
            {
                _button.image.color = _defaultColor;
            }
        }
    }
}
