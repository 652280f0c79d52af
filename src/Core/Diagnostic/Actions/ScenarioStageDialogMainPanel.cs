/*
 * Builds the left panel menu leading to up to three dialog stages, creating each stage and its
 * panel button only when the matching selector controller returns a correct trigger. Pressing a
 * button hides the panel and shows that stage. When a stage raises OnEnd, its button is disabled
 * and the panel either disables itself once all buttons are disabled or shows itself again if the
 * flag is true. With no buttons created, the stage disables itself at construction.
 */
using System.Linq;
using System.Collections.Generic;
using Core.Books;
using Core.Diagnostic.ScenarioUI;
using Core.Diagnostic.ScenarioUI.Components.PanelOnlyButtons;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using Core.Signals;
using Core.SpeechKit;
using UnityEngine;
using Object = UnityEngine.Object;
using Supyrb;

namespace Core.Diagnostic.Actions
{
    public class ScenarioStageDialogMainPanel : ScenarioStage
    {
        private readonly DiagnosticController _diagnosticController;
        private readonly PanelButtons _panelButtonsLeft;
        private readonly List<GameObject> _elementsUI = new List<GameObject>();
        private readonly ScenarioStageButton _scenarioStepButton;
        private readonly Speaker _speaker;
        private ScenarioStageDialogAnamnesisDisease _anamnesisDisease;
        private ScenarioStageDialogAnamnesisLife _anamnesisLife;
        private ScenarioStageDialogComplaint _complaint;
        private bool _isActive;
        private bool _isLocked;

        /// <summary>
        /// Any exception during setup is caught and logged, so the constructor always returns an
        /// instance, possibly with some stages or buttons missing.
        /// </summary>
        public ScenarioStageDialogMainPanel(ScenarioStageButton scenarioStepButton, Speaker speaker, DiagnosticController diagnosticController)
        {
            try
            {
                _diagnosticController = diagnosticController;
                _speaker = speaker;
                _scenarioStepButton = scenarioStepButton;
                _scenarioStepButton.Enable();
                _panelButtonsLeft = _diagnosticController.GetPanelButtons_Left();
                GeneratePanelButtons();

                if (!_elementsUI.Any())
                {
                    Disable();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("[ScenarioStageDialogMainPanel] Unexpected exception. Check next logs..." + e);
            }
        }

        /// <summary>
        /// Hiding also hides every child stage that exists; showing brings back only the panel and
        /// its buttons.
        /// </summary>
        public override void SetVisible(bool val)
        {
            _isActive = val;
            foreach (var ui in _elementsUI)
            {
                ui.SetActive(val);
            }

            _panelButtonsLeft.SetVisibility(val);

            if (!val)
            {
                _complaint?.SetVisible(false);
                _anamnesisDisease?.SetVisible(false);
                _anamnesisLife?.SetVisible(false);
            }
        }

        /// <summary>
        /// Passes true to the step button's Disable, unlike Lock, which passes false.
        /// </summary>
        public override sealed void Disable()
        {
            _isLocked = false;
            SetVisible(false);
            _scenarioStepButton.Disable(true);
            _diagnosticController.ShowHistoryB();
        }

        /// <summary>
        /// Finds the button whose GameObject name equals TextData.Get(107), the same text passed to
        /// GenerateButton for this stage.
        /// </summary>
        private void DisableButton_Complaint(bool showIfSomethingActive)
        {
            foreach (var button in _elementsUI)
            {
                if (button.name == TextData.Get(107)) // Жалобы
                {
                    button.GetComponent<PanelButton>().Disable();
                }
            }

            CheckIfAllButtonsDisabled(showIfSomethingActive);
        }

        private void DisableButton_AnamnesisDisease(bool showIfSomethingActive)
        {
            foreach (var button in _elementsUI)
            {
                if (button.name == TextData.Get(177)) // Анамнез заболевания
                {
                    button.GetComponent<PanelButton>().Disable();
                }
            }

            CheckIfAllButtonsDisabled(showIfSomethingActive);
        }

        private void DisableButton_AnamnesisLife(bool showIfSomethingActive)
        {
            foreach (var button in _elementsUI)
            {
                if (button.name == TextData.Get(176)) // Анамнез жизни
                {
                    button.GetComponent<PanelButton>().Disable();
                }
            }

            CheckIfAllButtonsDisabled(showIfSomethingActive);
        }

        /// <summary>
        /// With three buttons where two are already disabled: if the third stage ends through
        /// Disable (flag true), the panel and cursor come back; if it ends through a synced answer
        /// (flag false), the panel stays hidden. Once all three are disabled, Disable runs instead.
        /// </summary>
        private void CheckIfAllButtonsDisabled(bool showIfSomethingActive)
        {
            if (_elementsUI.All(button => button.GetComponent<PanelButton>().IsDisabled()))
            {
                Disable();

                return;
            }

            if (!showIfSomethingActive)
            {
                return;
            }

            SetVisible(true);
            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
        }

        /// <summary>
        /// Each stage is built with the same step button, speaker and controller, handed to its
        /// selector controller's Init and subscribed to its OnEnd before its button is added. The
        /// panel ends hidden.
        /// </summary>
        private void GeneratePanelButtons()
        {
            if (_diagnosticController.complaintSelectorController.GetCorrectTrigger().IsSome())
            {
                _complaint = new ScenarioStageDialogComplaint(_scenarioStepButton, _speaker, _diagnosticController);
                _complaint.OnEnd += DisableButton_Complaint;
                _diagnosticController.complaintSelectorController.Init(_complaint);

                var panel = _panelButtonsLeft.GenerateButton(TextData.Get(107)); // Жалобы
                panel.onPress += OpenWindow_Complaint;
                _elementsUI.Add(panel.gameObject);
            }

            if (_diagnosticController.anamnesisDiseaseSelectorController.GetCorrectTrigger().IsSome())
            {
                _anamnesisDisease = new ScenarioStageDialogAnamnesisDisease(_scenarioStepButton, _speaker, _diagnosticController);
                _anamnesisDisease.OnEnd += DisableButton_AnamnesisDisease;
                _diagnosticController.anamnesisDiseaseSelectorController.Init(_anamnesisDisease);
            
                var panel = _panelButtonsLeft.GenerateButton(TextData.Get(177)); // Анамнез заболевания
                panel.onPress += OpenWindow_AnamnesisDisease;
                _elementsUI.Add(panel.gameObject);
            }
            if (_diagnosticController.anamnesisLifeSelectorController.GetCorrectTrigger().IsSome())
            {
                _anamnesisLife = new ScenarioStageDialogAnamnesisLife(_scenarioStepButton, _speaker, _diagnosticController);
                _anamnesisLife.OnEnd += DisableButton_AnamnesisLife;
                _diagnosticController.anamnesisLifeSelectorController.Init(_anamnesisLife);
            
                var panel = _panelButtonsLeft.GenerateButton(TextData.Get(176)); // Анамнез жизни
                panel.onPress += OpenWindow_AnamnesisLife;
                _elementsUI.Add(panel.gameObject);
            }

            SetVisible(false);
        }

        private void OpenWindow_Complaint()
        {
            _panelButtonsLeft.SetVisibility(false);
            _complaint.SetVisible(true);
        }

        private void OpenWindow_AnamnesisDisease()
        {
            _panelButtonsLeft.SetVisibility(false);
            _anamnesisDisease.SetVisible(true);
        }

        private void OpenWindow_AnamnesisLife()
        {
            _panelButtonsLeft.SetVisibility(false);
            _anamnesisLife.SetVisible(true);
        }

        /// <summary>
        /// Child stages reset first, then the panel buttons are destroyed; _isActive keeps its
        /// value.
        /// </summary>
        public sealed override void Reset()
        {
            _isLocked = false;
            _anamnesisDisease?.Reset();
            _anamnesisLife?.Reset();
            _complaint?.Reset();
            ResetUI();
        }

        private void ResetUI()
        {
            foreach (var uiElement in _elementsUI)
            {
                Object.Destroy(uiElement);
            }

            _elementsUI.Clear();
        }

        /// <summary>
        /// Does nothing when already locked or when the step button is not enabled, so Unlock only
        /// re-enables a button this stage disabled.
        /// </summary>
        public override void Lock()
        {
            if (_isLocked || !_scenarioStepButton.IsEnabled)
            {
                return;
            }

            _scenarioStepButton.Disable(false);
            _isLocked = true;
        }

        /// <summary>
        /// The step button is marked again only while the panel is visible.
        /// </summary>
        public override void Unlock()
        {
            if (!_isLocked)
            {
                return;
            }

            _scenarioStepButton.Enable();
            _isLocked = false;

            if (!_isActive)
            {
                return;
            }

            _scenarioStepButton.Mark();
        }
    }
}
