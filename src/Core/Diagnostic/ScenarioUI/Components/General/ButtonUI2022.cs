using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Diagnostic.ScenarioUI.Components.General
{
    /// <summary>
    /// The scenario screen's toggle button: pressing it makes it the chosen one (the button chosen
    /// before loses focus), pressing again or Unpress releases it. It can be disabled (greyed)
    /// and shows whether its part of the scenario was visited.
    /// </summary>
    public class ButtonUI2022 : MonoBehaviour
    {
        /// <summary>The button chosen last; pressing another releases it.</summary>
        public static ButtonUI2022 PreviousButton;

        [SerializeField] private Button _button;
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private Image _background;
        [SerializeField] private Image _icon;
        [SerializeField] private GameObject _visitedMark;
        [SerializeField] private Color _normalColor = Color.white;
        [SerializeField] private Color _chosenColor = new Color(0.63f, 0.82f, 1f, 1f);
        [SerializeField] private Color _disabledColor = new Color(0.733f, 0.733f, 0.733f, 1f);

        public Action OnPress;
        public Action OnFocusLost;

        /// <summary>When set, pressing this button leaves the previously chosen one as it is.</summary>
        public bool DontUnpressAnything;

        private DiagnosticController _diagnosticController;

        public bool IsChosen { get; private set; }
        public bool IsEnabled { get; private set; } = true;
        public bool IsDisabled => !IsEnabled;

        private void Awake()
        {
            if (_button != null)
            {
                _button.onClick.AddListener(Press);
            }
        }

        public void Init(DiagnosticController diagnosticController)
        {
            _diagnosticController = diagnosticController;
        }

        public void SetTitle(string title)
        {
            if (_title != null)
            {
                _title.text = title;
            }
        }

        /// <summary>
        /// Toggles the button: a chosen button is released, another one becomes chosen. Nothing
        /// happens while it is disabled or while the scenario blocks input.
        /// </summary>
        public void Press()
        {
            if (!IsEnabled || (_diagnosticController != null && _diagnosticController.IsBlocked))
            {
                return;
            }

            if (IsChosen)
            {
                Unpress();
                return;
            }

            if (!DontUnpressAnything && PreviousButton != null && PreviousButton != this)
            {
                PreviousButton.Unpress();
            }

            if (!DontUnpressAnything)
            {
                PreviousButton = this;
            }

            SetChosenStatus(true);
            OnPress?.Invoke();
        }

        /// <summary>
        /// Releases the button and tells its owner that it lost focus.
        /// </summary>
        public void Unpress()
        {
            if (!IsChosen)
            {
                return;
            }

            SetChosenStatus(false);
            if (PreviousButton == this)
            {
                PreviousButton = null;
            }

            OnFocusLost?.Invoke();
        }

        /// <summary>
        /// Shows the button chosen or not. With makePrevious the button also becomes (or stops
        /// being) the one that the next press releases.
        /// </summary>
        public void SetChosenStatus(bool status, bool makePrevious = false)
        {
            IsChosen = status;
            if (makePrevious)
            {
                if (status)
                {
                    PreviousButton = this;
                }
                else if (PreviousButton == this)
                {
                    PreviousButton = null;
                }
            }

            Refresh();
        }

        public void ResetChoosenStatus()
        {
            SetChosenStatus(false, true);
        }

        public void Enable()
        {
            IsEnabled = true;
            if (_button != null)
            {
                _button.interactable = true;
            }

            Refresh();
        }

        /// <summary>
        /// Greys the button out; with resetChosen a chosen button is also released (silently).
        /// </summary>
        public void Disable(bool resetChosen = false)
        {
            IsEnabled = false;
            if (_button != null)
            {
                _button.interactable = false;
            }

            if (resetChosen)
            {
                ResetChoosenStatus();
            }

            Refresh();
        }

        public bool IsUnpressed() => !IsChosen;

        public void SetIconSprite(Sprite sprite)
        {
            if (_icon != null)
            {
                _icon.sprite = sprite;
            }
        }

        public void SetDisabled(bool disabled, bool resetChosen = false)
        {
            if (disabled)
            {
                Disable(resetChosen);
            }
            else
            {
                Enable();
            }
        }

        public void SetVisitedState(bool visited)
        {
            if (_visitedMark != null)
            {
                _visitedMark.SetActive(visited);
            }
        }

        private void Refresh()
        {
            if (_background != null)
            {
                _background.color = !IsEnabled ? _disabledColor : IsChosen ? _chosenColor : _normalColor;
            }
        }
    }
}
