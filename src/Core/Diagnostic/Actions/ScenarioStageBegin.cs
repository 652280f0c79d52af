/*
 * Builds and runs the opening stage of a diagnostic scenario: one checkbox per check-table action
 * whose menu is 1, placed in the left data window. Each checkbox is paired in _eventPack with an
 * async action, either sitting the patient down or starting a patient dialog. Ticking boxes
 * enables the window's two buttons, and pressing one runs the ticked actions in sequence,
 * destroying each checkbox whose action finished. When a run completes, the window is shown again,
 * or the stage button is disabled once no checkboxes remain. A cancellation source created on each
 * SetVisible(true) is shared by runs and cancelled by CancelCurrentExecutedEvents.
 */
using JetBrains.Annotations;
using Core.Books;
using Core.Signals;
using Core.Books.V2;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Core.Common;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using System.Collections.Generic;
using System.Threading;
using System;
using Core.Books.V2.Source;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.CorrectnessIndicator;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using static Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal.DataWindowUniversal;


namespace Core.Diagnostic.Actions
{
    public class ScenarioStageBegin : ScenarioStage
    {
        private readonly ICorrectnessIndicator _correctnessIndicator;
        private readonly DataWindowUniversal _dataWindowUniversalLeft;
        private readonly DiagnosticController _diagnosticController;
        /// <summary>
        /// Checkbox GameObjects still on offer; execution skips any _eventPack entry whose checkbox
        /// is no longer in this list.
        /// </summary>
        private readonly List<GameObject> _elementsUI = new List<GameObject>();

        /// <summary>
        /// Entries are never removed, so ExecuteSelectedEvents filters them by _elementsUI
        /// membership and the tick state.
        /// </summary>
        private readonly List<( Func<CancellationToken, UniTask> Action, CheckBoxBigButton CheckBox )> _eventPack =
            new List<( Func<CancellationToken, UniTask> Action, CheckBoxBigButton CheckBox )>();

        /// <summary>
        /// Boxes ticked but not yet run; whenever this list is non-empty, both window buttons are
        /// enabled.
        /// </summary>
        private readonly List<CheckBoxBigButton> _markedUnconfirmedCheckBoxes = new List<CheckBoxBigButton>();

        private readonly ScenarioStageButton _scenarioStepButton;
        private readonly Speaker _speaker;
        private readonly PatientController _patientController;
        private CancellationTokenSource _cts;
        private bool _isActive;

        public ScenarioStageBegin([NotNull] ScenarioStageButton scenarioStepButton,
                                  [NotNull] ICorrectnessIndicator correctnessIndicator,
                                  [NotNull] Speaker speaker,
                                  [NotNull] DiagnosticController diagnosticController)
        {
            // A failure here is only logged, so the stage can be left partly built, for example
            // with some checkboxes generated.
            try
            {
                _diagnosticController = diagnosticController;
                _correctnessIndicator = correctnessIndicator;
                _speaker = speaker;
                _patientController = _diagnosticController.assets.patientController;
                _scenarioStepButton = scenarioStepButton;
                _scenarioStepButton.Enable();
                _dataWindowUniversalLeft = _diagnosticController.GetDataWindowUniversal_Left();
                GenerateUIElements();
                // With no usable actions, the stage button is disabled straight away.
                if (!_elementsUI.Any()) _scenarioStepButton.Disable(true);
            }
            catch(Exception e)
            {
                Debug.LogError("[ScenarioStageBegin] Unexpected exception. Check next logs..." + e);
            }
        }


        public override void SetVisible(bool val)
        {
            _isActive = val;

            if (val)
            {
                // A fresh source per showing; the button handlers read _cts.Token only when
                // pressed, so they use the source current at that moment.
                _cts = new CancellationTokenSource();
                
                _dataWindowUniversalLeft.SetTitleLeftButton(TextData.Get(358));
                _dataWindowUniversalLeft.SetTitleRightButton(TextData.Get(359));
                _dataWindowUniversalLeft.SetVisibilityLeftButton(true);
                _dataWindowUniversalLeft.SetVisibilityRightButton(true);

                CheckAndUnlockButtons_leftWindow();
                // The left button runs the actions with dialog, the right one silently, which also
                // enables skip-dialog mode and kills the correctness indicator.
                _dataWindowUniversalLeft.OnPressLeftButton = () => ExecuteSelectedEvents(false, _cts.Token).Forget();
                _dataWindowUniversalLeft.OnPressRightButton = () => ExecuteSelectedEvents(true, _cts.Token).Forget();
            }
            
            foreach (GameObject o in _elementsUI)
                o.SetActive(val);

            // The top panel is hidden whether showing or hiding.
            _dataWindowUniversalLeft.SetTopPanelStatus(false);
            _dataWindowUniversalLeft.SetVisibility(val, this);
        }

        public void TrySyncUiWithRegisteredAnswer(string data)
        {
            // Matches on the checkbox id, which is the action's RuntimeId; only the first match is
            // taken.
            var uiToRemove = _elementsUI.FirstOrDefault(u => u.TryGetComponent<CheckBoxBigButton>(out var checkbox) && checkbox.id == data);
            
            // The object is dropped from the list but not destroyed, which is enough for execution
            // to skip its action.
            if (uiToRemove != null)
                _elementsUI.Remove(uiToRemove);
        }


        private void GenerateUIElements()
        {
            // Only actions whose Menu value is present and equal to 1 become checkboxes.
            _scenarioStepButton.ResetChoosenStatus();

            foreach (CheckTableAction beginAction in 
                     _diagnosticController.checkTableController.CurrentStatusCheckTable.Actions
                         .Where(action => action.Menu.IsSomeAnd(menu => menu == 1)).ToList())
            {
                // ButtonName is used when set, otherwise Name.
                string name = beginAction.ButtonName.OrElse(beginAction.Name);
                CheckBoxBigButton checkBoxButton = _dataWindowUniversalLeft.GenerateCheckBox(name, 0, true, CheckBoxState.None, true, beginAction.RuntimeId);
                
                _elementsUI.Add(checkBoxButton.gameObject);
                // Checkboxes start hidden until SetVisible(true) activates them.
                checkBoxButton.gameObject.SetActive(false);
                checkBoxButton.OnPress += () => PressedCheckBox(checkBoxButton);
                checkBoxButton.actionTriggerIds = beginAction.ActionTriggers;
                checkBoxButton.checkUpTriggerIds = beginAction.CheckupIdTriggers;

                // A PatientSit trigger takes precedence, so such an action sits the patient down
                // even if it also has speech or an answer.
                if (beginAction.ActionTriggers
                    .IsSomeAnd(actionTriggers => actionTriggers
                        .Any(trigger => trigger.Equals("PatientSit"))))
                {
                    _eventPack.Add((SitDown, checkBoxButton));
                }
                else if (beginAction.Speech.IsSome() || beginAction.Answer.IsSome())
                {
                    // Missing speech or answer is passed as null; the lambda captures beginAction
                    // for use at run time.
                    _eventPack.Add((t => 
                            _patientController.StartDialogAsync(beginAction.RuntimeId, beginAction.Speech.OrElse(null), beginAction.Answer.OrElse(null), true, t), 
                        checkBoxButton));
                }
                else
                {
                    // Actions with neither a sit trigger nor dialog get no _eventPack entry, and
                    // their checkbox is discarded.
                    Debug.LogError("[ScenarioStageBegin] Finded unknown replica id: " + beginAction.RuntimeId  + " | " + beginAction.Name);
                    GameObject checkBoxButtonGameObject = checkBoxButton.gameObject;
                    _elementsUI.Remove(checkBoxButtonGameObject);
                    checkBoxButtonGameObject.SetActive(false);
                    UnityEngine.Object.Destroy(checkBoxButtonGameObject);
                }
            }
        }
        
        public void CancelCurrentExecutedEvents() 
        {
            // After this, _cts stays null until the next SetVisible(true).
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }

        private async UniTaskVoid ExecuteSelectedEvents(bool isSilent, CancellationToken token = default)
        {
            // With nothing ticked, the method returns before touching any UI.
            if (!_eventPack.Any(x => x.CheckBox.IsMarked)) return;
            _speaker.StopSpeaking();
            _diagnosticController.messageHintController.SkipCurrentAction(true);
            // The window is hidden for the run; ShowOrBlockWindow decides afterwards whether it
            // returns.
            SetVisible(false);
            _patientController.SetSkipDialogModeEnabled(isSilent);
            if (isSilent) 
                _correctnessIndicator.Kill();
            _diagnosticController.LockUI();
            // A snapshot is iterated, and actions run in generation order, not the order the boxes
            // were ticked.
            foreach ((Func<CancellationToken, UniTask> action, CheckBoxBigButton checkBoxButton) in _eventPack.ToArray())
            {
                // A destroyed Unity object compares equal to null, so removed checkboxes are
                // skipped here.
                if (checkBoxButton == null)
                    continue;
                if (!_elementsUI.Contains(checkBoxButton.gameObject))
                    continue;
                if (!checkBoxButton.IsMarked)
                    continue;
                await action.Invoke(token);
                // If the controller stopped during the action, the method returns without
                // reshowing the window, unlocking the UI or turning skip-dialog mode off.
                if (!_diagnosticController.IsLaunched) return;
                // Only a checkbox whose action completed is removed, so it cannot be run twice.
                RemoveUIElement(checkBoxButton.gameObject);
            }
            ShowOrBlockWindow();
            _diagnosticController.UnlockUI(true);
            DisableSkipDialog();
        }

        private void RemoveUIElement([CanBeNull] GameObject gameObject)
        {
            if (gameObject == null) return;
            _elementsUI.Remove(gameObject);
            UnityEngine.Object.Destroy(gameObject);
        }

        public void RemoveUIElementByTriggerID(string actionTrigger)
        {
            // Removes the first checkbox whose trigger list contains actionTrigger, for example
            // after the same trigger fired elsewhere.
            if (_elementsUI.IsNullOrEmpty()) return;

            var elementToRemove = _elementsUI
                .Select(x => x.GetComponent<CheckBoxBigButton>())
                .FirstOrDefault(action =>
                    action != null && action.actionTriggerIds.IsSomeAnd(actionTriggers => actionTriggers.Contains(actionTrigger)));

            // Only the first match is removed from the list, and its GameObject is destroyed.
            if (elementToRemove != null)
                RemoveUIElement(elementToRemove.gameObject);
        }

        private async UniTask SitDown(CancellationToken token = default)
        {
            // The controller is fetched again and checked for null before the sitting state is
            // launched with the caller's token.
            PatientController patientController = _diagnosticController.assets.patientController; 
            if(patientController != null)
                await patientController.LaunchPatientStateById((int)PatientAnimationStateId.Sitting, false, true, token, true);
        }

        private void ShowOrBlockWindow()
        {
            // SetVisible(true) runs first and may enable the buttons from stale entries; the
            // clearing and disabling below then leave both buttons off until a box is ticked
            // again.
            if (_elementsUI.Any())
            {
                SetVisible(true);
                Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
            }
            else
            {
                // No checkboxes left, so the stage is marked inactive and its button is disabled.
                Disable();
            }

            _markedUnconfirmedCheckBoxes.Clear();
            _dataWindowUniversalLeft.DisableRightButton();
            _dataWindowUniversalLeft.DisableLeftButton();
        }
        
        private void DisableSkipDialog()
        {
            _patientController.SetSkipDialogModeEnabled(false);
        }

        public override void Disable()
        {
            _isActive = false;
            _scenarioStepButton.Disable(true);
        }

        public override void Reset()
        {
            // Checkboxes are destroyed but _eventPack keeps its entries; those are then skipped
            // because _elementsUI is empty.
            _markedUnconfirmedCheckBoxes.Clear();
            ResetUI();
        }


        private void CheckAndUnlockButtons_leftWindow()
        {
            if (_markedUnconfirmedCheckBoxes.Any())
            {
                _dataWindowUniversalLeft.EnableRightButton();
                _dataWindowUniversalLeft.EnableLeftButton();
            }
            else
            {
                _dataWindowUniversalLeft.DisableRightButton();
                _dataWindowUniversalLeft.DisableLeftButton();
            }
        }

        private void PressedCheckBox(CheckBoxBigButton checkBoxButton)
        {
            // Unticking a box drops only that box from the unconfirmed list, so the run buttons
            // stay enabled while other boxes are still ticked.
            if (checkBoxButton.IsMarked) _markedUnconfirmedCheckBoxes.Add(checkBoxButton);
            else _markedUnconfirmedCheckBoxes.Remove(checkBoxButton);

            CheckAndUnlockButtons_leftWindow();
        }
        
        private void ResetUI()
        {
            // Entries already destroyed elsewhere are skipped before the list is cleared.
            foreach (GameObject elementUI in _elementsUI.Where(elementUI => elementUI != null)) 
                UnityEngine.Object.Destroy(elementUI);
            _elementsUI.Clear();
        }

        public override void Lock()
        {
            _scenarioStepButton.Disable(false);
        }

        public override void Unlock()
        {
            // The button is re-enabled only while checkboxes remain, and is marked if the stage is
            // currently shown.
            if (_elementsUI.Any())
                _scenarioStepButton.Enable();
            if (_isActive) _scenarioStepButton.Mark();
        }
    }
}
