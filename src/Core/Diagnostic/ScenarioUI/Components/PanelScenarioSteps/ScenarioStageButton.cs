/*
 * Relays the presses and focus losses of a ButtonUI2022 on the same object as events carrying this
 * button's ScenarioStep. It also keeps IsMarked in step with the button's visited mark. The
 * ButtonUI2022 is found or added on first use, from Awake or from any member, whichever comes
 * first.
 */
using System;
using Core.Diagnostic.ScenarioUI.Components.General;
using UnityEngine;

namespace Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps
{
    /// <summary>
    /// A button of the scenario steps panel: pressing it opens its stage, losing focus closes it.
    /// A stage that was gone through is marked.
    /// </summary>
    public class ScenarioStageButton : MonoBehaviour
    {
        public ScenarioStep _scenarioStep;

        public event Action<ScenarioStep> OnPress;
        public event Action<ScenarioStep> OnFocusLost;

        private ButtonUI2022 _buttonUi;

        public bool IsEnabled => GetButtonUi().IsEnabled;
        public bool IsMarked { get; private set; }

        private void Awake()
        {
            GetButtonUi();
        }

        public ButtonUI2022 Button => GetButtonUi();

        public void RemoveAllListeners()
        {
            // Only the outer events are cleared; the relays on the ButtonUI2022 stay subscribed
            // and then invoke nothing.
            OnPress = null;
            OnFocusLost = null;
        }

        public ButtonUI2022 GetButtonUi()
        {
            if (_buttonUi != null)
            {
                return _buttonUi;
            }

            // The result is cached after the first call, so the two relays below are subscribed
            // exactly once; an object without the component gets one added.
            _buttonUi = GetComponent<ButtonUI2022>();
            if (_buttonUi == null)
            {
                _buttonUi = gameObject.AddComponent<ButtonUI2022>();
            }

            _buttonUi.OnPress += () => OnPress?.Invoke(_scenarioStep);
            _buttonUi.OnFocusLost += () => OnFocusLost?.Invoke(_scenarioStep);
            return _buttonUi;
        }

        public ScenarioStep GetStageType() => _scenarioStep;

        public void Enable() => GetButtonUi().Enable();

        public void Disable(bool resetChosen = false) => GetButtonUi().Disable(resetChosen);

        public void ResetChoosenStatus() => GetButtonUi().ResetChoosenStatus();

        public void Unpress() => GetButtonUi().Unpress();

        public void Mark()
        {
            IsMarked = true;
            // IsMarked and the visited mark change together; ResetVisited clears both.
            GetButtonUi().SetVisitedState(true);
        }

        public void ResetVisited()
        {
            IsMarked = false;
            GetButtonUi().SetVisitedState(false);
        }
    }
}
