/*
 * Wraps a Unity Button so that clicks reach onPress only while the button is not disabled. The
 * disabled state is mirrored onto the Button's interactable flag and onto a ButtonUI2022 found
 * among its children, if there is one. Marking is a separate flag with an optional frame and does
 * not depend on the disabled state.
 */
using System;
using Core.Diagnostic.ScenarioUI.Components.General;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Diagnostic.ScenarioUI.Components.PanelOnlyButtons
{
    /// <summary>
    /// A button of a side panel (commands, systems, dialog parts). Pressing runs onPress while it
    /// is enabled; the button the user is working with is marked.
    /// </summary>
    public class PanelButton : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private TextMeshProUGUI _label;
        [SerializeField] private Image _icon;
        [SerializeField] private GameObject _markFrame;

        public Action onPress;

        /// <summary>The body system this button opens, in the systems window.</summary>
        public string CurrentSystemID;

        private ButtonUI2022 _buttonUi;
        private bool _isDisabled;

        public bool IsMarked { get; private set; }
        public bool IsEnabled => !_isDisabled;

        public ButtonUI2022 ButtonUI
        {
            get
            {
                if (_buttonUi == null)
                {
                    // The lookup is cached only once it succeeds; without a ButtonUI2022 in the
                    // hierarchy it repeats on every access and returns null.
                    // GetComponentInChildren also searches this object itself.
                    _buttonUi = GetComponentInChildren<ButtonUI2022>();
                }

                return _buttonUi;
            }
        }

        private void Awake()
        {
            if (_button != null)
            {
                _button.onClick.AddListener(Press);
            }
        }

        public void SetText(string text)
        {
            if (_label != null)
            {
                _label.text = text;
            }
        }

        /// <summary>
        /// Falls back to the GameObject's name when no label is assigned; PanelButtons sets that
        /// name to the same text.
        /// </summary>
        public string GetText() => _label != null ? _label.text : name;

        public void SetIcon(Sprite sprite)
        {
            if (_icon != null)
            {
                _icon.sprite = sprite;
                // A null sprite hides the image rather than showing an empty one.
                _icon.enabled = sprite != null;
            }
        }

        public void Press()
        {
            // Checks the flag, not only interactable, so calls made from code are also ignored
            // while disabled.
            if (_isDisabled)
            {
                return;
            }

            onPress?.Invoke();
        }

        public void Enable()
        {
            SetDisabledState(false);
        }

        public void Disable(bool unmark = false)
        {
            SetDisabledState(true);
            // Only the mark is cleared here; the inner ButtonUI2022 keeps its chosen state.
            if (unmark)
            {
                Unmark();
            }
        }

        public bool IsDisabled() => _isDisabled;

        public void Mark()
        {
            IsMarked = true;
            if (_markFrame != null)
            {
                _markFrame.SetActive(true);
            }
        }

        public void Unmark()
        {
            IsMarked = false;
            if (_markFrame != null)
            {
                _markFrame.SetActive(false);
            }
        }

        private void SetDisabledState(bool disabled)
        {
            _isDisabled = disabled;
            if (_button != null)
            {
                _button.interactable = !disabled;
            }

            if (ButtonUI != null)
            {
                // Called without resetChosen, so a chosen inner button stays chosen while it is
                // greyed out.
                ButtonUI.SetDisabled(disabled);
            }
        }
    }
}
