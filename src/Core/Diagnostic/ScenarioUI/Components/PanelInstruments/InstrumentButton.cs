using System;
using Core.Diagnostic.ScenarioUI.Components.General;
using UnityEngine;

namespace Core.Diagnostic.ScenarioUI.Components.PanelInstruments
{
    /// <summary>
    /// A button of the instruments panel: pressing it takes up (or, pressed again, puts down) the
    /// instrument of its type.
    /// </summary>
    public class InstrumentButton : MonoBehaviour
    {
        public InstrumentType _instrumentType;

        public event Action<InstrumentType> OnPress;
        public event Action<InstrumentType> OnFocusLost;

        private ButtonUI2022 _buttonUi;
        private bool _isMarked;

        public ButtonUI2022 ButtonUI
        {
            get
            {
                EnsureButtonUi();
                return _buttonUi;
            }
        }

        public bool IsEnabled => ButtonUI.IsEnabled;

        private void Awake()
        {
            EnsureButtonUi();
        }

        private void EnsureButtonUi()
        {
            if (_buttonUi != null)
            {
                return;
            }

            _buttonUi = GetComponent<ButtonUI2022>();
            if (_buttonUi == null)
            {
                _buttonUi = gameObject.AddComponent<ButtonUI2022>();
            }

            _buttonUi.OnPress += () => OnPress?.Invoke(_instrumentType);
            _buttonUi.OnFocusLost += () => OnFocusLost?.Invoke(_instrumentType);
        }

        public InstrumentType GetInstrumentType() => _instrumentType;

        public void Enable() => ButtonUI.Enable();

        public void Disable(bool resetChosen = false) => ButtonUI.Disable(resetChosen);

        public void SetChoosen(bool status) => ButtonUI.SetChosenStatus(status);

        public void SetVisitedState(bool visited = true)
        {
            _isMarked = visited;
            ButtonUI.SetVisitedState(visited);
        }

        /// <summary>The instrument was used at least once in this scenario.</summary>
        public bool IsMarked() => _isMarked;

        public void Unpress() => ButtonUI.Unpress();

        /// <summary>Presses the button on behalf of the program (not the user's click).</summary>
        public void PressRemotly() => ButtonUI.Press();
    }
}
