/*
 * A big toggle button that shows its marked state through its outline color. Awake reads the
 * default color from the background and the selected color from the outline, then resets the
 * outline to the default color. Pressed flips the mark and calls OnPress. If the button is marked
 * and may not be unchecked, it calls OnPressWhenCannotBeUnchecked instead. Disable overrides every
 * color until Enable restores the colors from the mark.
 */
using System;
using Core.Books.V2;
using Core.Common;
using Core.Skin;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Core.Diagnostic.ScenarioUI.Components.General
{
    public class CheckBoxBigButton : MonoBehaviour
    {
        [FormerlySerializedAs("_button")] [SerializeField]
        private Button button;

        public Image background;
        public bool IsDisabled { get; private set; }
        public TextMeshProUGUI label;
        public Outline outline;

        public Opt<string[]> actionTriggerIds;
        public Opt<int[]> checkUpTriggerIds;
        private Color _defaultColor;
        private Color _selectedColor;
        public Action OnPress { get; set; }
        /// <summary>
        /// Starts true. The selected outline only appears once SetUnchecked(false), Pressed or
        /// Enable applies it.
        /// </summary>
        private bool _isMarked = true;
        public bool IsMarked
        {
            // Reads false while disabled, even though the stored mark is kept. The setter changes
            // only the field, not the colors.
            get => _isMarked && !IsDisabled;
            set => _isMarked = value;
        }
        public object Value { get; set; }
        public bool IsCanBeUnchecked { get; set; } = true;

        public CheckUpRef CurrentFullCheckUp;
        public Action OnPressWhenCannotBeUnchecked { get; set; }

        [NonSerialized]
        public string id;

        private void Awake()
        {
            button.onClick.AddListener(() => { Pressed(); });

            // The inspector colors must be read before they are overwritten. The outline's
            // authored color becomes the selected color.
            _defaultColor = ColorManager.GetNewColor(background.color);
            background.color = _defaultColor;
            _selectedColor = ColorManager.GetNewColor(outline.effectColor);
            outline.effectColor = _defaultColor;

            IsDisabled = false;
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
        /// Ignored while disabled. Unlike Pressed, it does not call OnPress and does not check
        /// IsCanBeUnchecked.
        /// </summary>
        public void SetUnchecked(bool val)
        {
            if (IsDisabled)
            {
                return;
            }

            _isMarked = !val;
            if (outline != null)
            {
                outline.effectColor = val ? _defaultColor : _selectedColor;
            }
        }

        public void Enable()
        {
            IsDisabled = false;
            SetDisabled(false);
        }

        public void Disable()
        {
            IsDisabled = true;
            SetDisabled(true);
        }

        /// <summary>
        /// If marked and IsCanBeUnchecked, it unmarks, resets the outline and background, and calls
        /// OnPress. If marked and it cannot be unchecked, nothing changes and only
        /// OnPressWhenCannotBeUnchecked runs. If unmarked, it marks and calls OnPress.
        /// </summary>
        public void Pressed()
        {
            if (IsDisabled)
            {
                return;
            }

            if (_isMarked)
            {
                if (IsCanBeUnchecked)
                {
                    _isMarked = false;
                    outline.effectColor = _defaultColor;
                    background.color = _defaultColor;
                    OnPress?.Invoke();
                    return;
                }

                OnPressWhenCannotBeUnchecked?.Invoke();
            }
            else
            {
                _isMarked = true;
                outline.effectColor = _selectedColor;
                button.image.color = _defaultColor;
                OnPress?.Invoke();
            }
        }

        /// <summary>
        /// Turning off the Button component stops clicks. On re-enable, the outline follows the
        /// stored mark.
        /// </summary>
        private void SetDisabled(bool val)
        {
            button.enabled = !val;

            if (val)
            {
                button.image.color = DiagnosticController.DisabledColor;
                outline.effectColor = DiagnosticController.DisabledColor;
            }
            else if (_isMarked)
            {
                outline.effectColor = _selectedColor;
                button.image.color = _defaultColor;
            }
            else
            {
                outline.effectColor = _defaultColor;
                button.image.color = _defaultColor;
            }
        }
    }
}
