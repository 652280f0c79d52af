/*
 * Builds and runs the ending stage of a diagnostic scenario. From the current check table it
 * creates a checkbox button in the left data window for each action whose menu value is 2, tags
 * the button as clothing, speaking or sitting, and pairs it with an async event in _eventPack.
 * Buttons that fit none of these kinds are destroyed. Showing the stage refreshes which buttons
 * can be pressed and wires the window's left button to run the marked events in creation order,
 * with the diagnostic UI locked. Lock and Unlock toggle the stage button and keep track of whether
 * it was this stage that disabled it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Blackout;
using Core.Books;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Books.V2.Source;
using Core.Diagnostic.ScenarioUI.Components;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Diagnostic.Actions
{
    public class ScenarioStageEnding : ScenarioStage
    {
        /// <summary>
        /// Stored in CheckBoxBigButton.Value so other methods can find a button by its kind, such
        /// as the sitting button, without keeping a separate reference.
        /// </summary>
        private enum EndingButton
        {
            PatientClothes,
            PatientSitDown,
            PatientSpeaking
        }
        
        private readonly IBlackout _blackout;
        private readonly DataWindowUniversal _dataWindowUniversalLeft;
        private readonly DiagnosticController _diagnosticController;
        private readonly PatientController _patientController;
        private readonly ScenarioStageButton _scenarioStepButton;

        /// <summary>
        /// _currentButtons is searched for marked buttons and for the sitting button, while
        /// _elementsUI holds the game objects that SetVisible shows or hides. Membership in
        /// _elementsUI is also required before ExecuteSelectedEvents runs a button's event.
        /// </summary>
        private readonly List<CheckBoxBigButton> _currentButtons = new List<CheckBoxBigButton>();
        private readonly List<GameObject> _elementsUI = new List<GameObject>();
        /// <summary>
        /// Entries are added in check-table order, and ExecuteSelectedEvents runs them in that same
        /// order.
        /// </summary>
        private readonly List<(Func<CancellationToken, UniTask>, CheckBoxBigButton)> _eventPack = new List<(Func<CancellationToken, UniTask>, CheckBoxBigButton)>();

        private CheckBoxBigButton _checkBoxClothesUp;
        private bool _isActive;
        /// <summary>
        /// Set only by Lock, so Unlock re-enables the stage button only when Lock was the one that
        /// disabled it.
        /// </summary>
        private bool _isLocked;

        public ScenarioStageEnding(ScenarioStageButton scenarioStepButton, IBlackout blackout, DiagnosticController diagnosticController)
        {
            // Any exception is logged, not rethrown, so fields assigned before the failure keep
            // their values and the stage may be left half built.
            try
            {
                _diagnosticController = diagnosticController;
                _blackout = blackout;
                _patientController = _diagnosticController.assets.patientController;

                _scenarioStepButton = scenarioStepButton;
                _scenarioStepButton.Enable();
                // Must be assigned before GenerateUIElements, which creates its checkboxes through
                // this window.
                _dataWindowUniversalLeft = _diagnosticController.GetDataWindowUniversal_Left();

                GenerateUIElements();
            }
            catch (Exception ex)
            {
                Debug.LogError("[ScenarioStageEnding] Unexpected exception. Check next logs..." + ex);
            }
        }

        /// <summary>
        /// Removing the matching element means SetVisible no longer toggles it, ResetUI no longer
        /// destroys it, and its event no longer passes the membership check in
        /// ExecuteSelectedEvents. The button object itself is left alone. Nothing happens when no
        /// button id equals data.
        /// </summary>
        public void TrySyncUiWithRegisteredAnswer(string data)
        {
            GameObject foundElement = _elementsUI.FirstOrDefault(u => u.TryGetComponent(out CheckBoxBigButton component) && component.id == data);
            if (foundElement != null)
            {
                _elementsUI.Remove(foundElement);
            }
        }

        public void SetSitDownButtonStatus(bool status)
        {
            // The type test skips buttons whose Value is not an EndingButton. When there is no
            // sitting button, the method does nothing.
            CheckBoxBigButton checkBoxBigButton = _currentButtons.FirstOrDefault(x => x.Value is EndingButton && (EndingButton)x.Value == EndingButton.PatientSitDown);

            if (checkBoxBigButton == null)
            {
                return;
            }
            
            if (status)
            {
                checkBoxBigButton.Enable();
            }
            else
            {
                checkBoxBigButton.Disable();
            }
        }

        public override void SetVisible(bool val)
        {
            // All elements in the window root are cleared first, so only this stage's elements are
            // turned back on below.
            _dataWindowUniversalLeft.DeactivateAllElementsInRoot();
            _isActive = val;
            if (val)
            {
                _dataWindowUniversalLeft.SetTitleLeftButton(TextData.Get(358));
                _dataWindowUniversalLeft.SetVisibilityLeftButton(true);
                _dataWindowUniversalLeft.SetVisibilityRightButton(false);
                // Assigning the handler replaces any earlier one, so showing the stage again does
                // not stack handlers. False means dialog is not skipped.
                _dataWindowUniversalLeft.OnPressLeftButton = delegate { ExecuteSelectedEvents(false).Forget(); };
                EnableOrDisablePatientState();
                // With nothing marked, for example right after generation, both window buttons
                // start disabled.
                CheckAndUnlockButtons_leftWindow(_currentButtons.Any(x => x.IsMarked));
            }

            foreach (GameObject element in _elementsUI)
            {
                element.SetActive(val);
            }

            _dataWindowUniversalLeft.SetTopPanelStatus(false);
            _dataWindowUniversalLeft.SetVisibility(val, this);
        }

        private void GenerateUIElements()
        {
            CheckTable currentCheckTable = _diagnosticController.checkTableController.CurrentStatusCheckTable;
            _scenarioStepButton.ResetChoosenStatus();
            // Only actions whose Menu has a value equal to 2 get a button. When ButtonName has no
            // value, Name is used as the label.
            foreach (CheckTableAction action in currentCheckTable.Actions.Where(a => a.Menu.IsSomeAnd(m => m == 2)).ToList())
            {
                string actionName = action.ButtonName.OrElse(action.Name);

                CheckBoxBigButton checkBoxButton = _dataWindowUniversalLeft.GenerateCheckBox(actionName, 0, true, DataWindowUniversal.CheckBoxState.None, true, action.RuntimeId);
                _currentButtons.Add(checkBoxButton);
                _elementsUI.Add(checkBoxButton.gameObject);
                // Buttons are created hidden and only appear once SetVisible(true) runs.
                checkBoxButton.gameObject.SetActive(false);
                
                // checkBoxButton is declared inside the loop, so each handler captures its own
                // button.
                checkBoxButton.OnPress += () => { PressedCheckBox(checkBoxButton); };

                string speech = action.Speech.OrElse(null);
                string answer = action.Answer.OrElse(null);

                // The checks run in priority order. An action with both a PatientSit trigger and a
                // speech line becomes a speaking button and never triggers the sitting event.
                // Trigger names are compared here without regard to case.
                if (action.ActionTriggers.IsSomeAnd(actionTriggers => actionTriggers.Any(t => string.Equals(t, "PatientInClothes", StringComparison.CurrentCultureIgnoreCase))))
                {
                    // Only one clothing button is kept, so if several actions carry this trigger,
                    // the last one wins.
                    _checkBoxClothesUp = checkBoxButton;
                    checkBoxButton.Value = EndingButton.PatientClothes;
                    _eventPack.Add((ClothesUp, checkBoxButton));
                }
                else if (!string.IsNullOrEmpty(speech) || !string.IsNullOrEmpty(answer))
                {
                    _eventPack.Add((ct => _patientController.StartDialogAsync(action.RuntimeId, speech, answer, true, ct), checkBoxButton));
                    checkBoxButton.Value = EndingButton.PatientSpeaking;
                }
                else if (action.ActionTriggers.IsSomeAnd(actionTriggers => actionTriggers.Any(t => string.Equals(t ,"PatientSit", StringComparison.CurrentCultureIgnoreCase))))
                {
                    checkBoxButton.Value = EndingButton.PatientSitDown;
                    _eventPack.Add((t => _patientController.LaunchPatientStateById(3, false, true, t), checkBoxButton));
                }
                else
                {
                    // An action with no trigger, speech or answer gets no event, so its button is
                    // taken out of _elementsUI and destroyed.
                    _elementsUI.Remove(checkBoxButton.gameObject);
                    GameObject destroyElement = checkBoxButton.gameObject;
                    destroyElement.SetActive(false);
                    UnityEngine.Object.Destroy(destroyElement);
                }
            }
        }

        private async UniTaskVoid ExecuteSelectedEvents(bool isSilent, CancellationToken token = default(CancellationToken))
        {
            // When nothing is marked, the method returns before hiding the stage or locking
            // anything.
            if (!_eventPack.Any(x => x.Item2.IsMarked))
            {
                return;
            }

            if (_diagnosticController.messageHintController.IsActive)
            {
                _diagnosticController.messageHintController.SkipCurrentAction(true);
            }

            SetVisible(false);
            _patientController.SetSkipDialogModeEnabled(isSilent);
            _diagnosticController.LockUI();
            (Func<CancellationToken, UniTask> Item1, CheckBoxBigButton Item2)[] array = _eventPack.ToArray();
            foreach ((Func<CancellationToken, UniTask> Item1, CheckBoxBigButton Item2) item in array)
            {
                if (item.Item2 != null && _elementsUI.Contains(item.Item2.gameObject) && item.Item2.IsMarked)
                {
                    await item.Item1(token);
                    // If the controller stopped while the event ran, the method returns here, so
                    // the unlock and skip-mode reset further down are not reached.
                    if (!_diagnosticController.IsLaunched)
                    {
                        return;
                    }
                    
                    // Disables each executed button so the same action cannot be chosen again.
                    BlockUiElement(item.Item2);
                    // Adds a 0.2 second pause on the Update loop between consecutive events.
                    await UniTask.Delay(TimeSpan.FromSeconds(0.2f), false, PlayerLoopTiming.Update, token);
                }
            }
            _diagnosticController.UnlockUI(true);

            DisableSkipDialog();
            _scenarioStepButton.ResetChoosenStatus();
        }

        private void DisableSkipDialog()
        {
            _patientController.SetSkipDialogModeEnabled(false);
        }

        private static void BlockUiElement(CheckBoxBigButton button)
        {
            if (button != null)
            {
                button.Disable();
            }
        }

        /// <summary>
        /// Both flags are cleared, so a later Unlock does nothing until Lock runs again.
        /// </summary>
        public override void Disable()
        {
            _isActive = false;
            _isLocked = false;
            _scenarioStepButton.Disable(true);
        }

        public sealed override void Reset()
        {
            _isLocked = false;
            // Once _elementsUI is emptied, no stored event can pass the membership check in
            // ExecuteSelectedEvents.
            ResetUI();
        }

        private void ResetUI()
        {
            _currentButtons.Clear();
            // The null check also filters out objects Unity has already destroyed, because Unity
            // overrides equality for destroyed objects.
            foreach (var elementUI in _elementsUI.Where(elementUI => elementUI != null))
            {
                UnityEngine.Object.Destroy(elementUI);   
            }
            _elementsUI.Clear();
        }

        /// <summary>
        /// Both window buttons follow the same state, even though SetVisible hides the right one.
        /// </summary>
        private void CheckAndUnlockButtons_leftWindow(bool isMarked)
        {
            if (isMarked)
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

        private void PressedCheckBox(CheckBoxBigButton button)
        {
            // Confirm stays enabled while any button is still marked.
            CheckAndUnlockButtons_leftWindow(_currentButtons.Any(x => x.IsMarked));
        }

        /// <summary>
        /// Runs in this order: register the trigger, pause briefly, play the clothing line if there
        /// is one, leave physical exam mode, cover the screen, dress the patient, switch to the
        /// normal camera, wait one frame, then fire the signals that end the blackout.
        /// </summary>
        private async UniTask ClothesUp(CancellationToken token = default(CancellationToken))
        {
            _diagnosticController.checkTableController.RegisterTriggerInvoke("PatientInClothes");
            await UniTask.Delay(TimeSpan.FromSeconds(0.2f), false, PlayerLoopTiming.Update, token);
            await PlaySpeakingIfExists(token);
            await _diagnosticController.physicalExamController.OnModeExit();
            // The returned signals are fired at the end, so dressing and the camera switch happen
            // while the blackout covers the screen.
            BlackoutSignals signals = await _blackout.ShowAndGetHideTask(0f);
            await _patientController.ShowClothes(true, token);
            _diagnosticController.physicalExamController.SwitchCamera(ChangePlayerManagerCameraType.Type.Normal);
            await UniTask.Yield();
            signals.FireOperation();
        }

        /// <summary>
        /// Searches every section of the scenario model, not just the current check table, for the
        /// first action with an exact, case-sensitive PatientInClothes trigger. It plays that
        /// action's speech with an empty answer. It always yields one frame, even when nothing is
        /// played.
        /// </summary>
        private async UniTask PlaySpeakingIfExists(CancellationToken token = default(CancellationToken))
        {
            KeyValuePair<int, List<CheckTableAction>> section = _diagnosticController.CurrentScenarioModel.ActionsBySection.FirstOrDefault(x => x.Value.FirstOrDefault(a => a.ActionTriggers.IsSomeAnd(actionTriggers => actionTriggers.Any(t => t == "PatientInClothes"))) != null);
            // When no section matches, FirstOrDefault returns a default pair whose Value is null,
            // which this check catches.
            if (section.Value != null && section.Value.Any())
            {
                CheckTableAction checkTableAction = section.Value.FirstOrDefault(action => action.ActionTriggers.IsSomeAnd(actionTriggers => actionTriggers.Any(t => t == "PatientInClothes")));
                if (checkTableAction != null)
                {
                    await _patientController.StartDialogAsync(checkTableAction.RuntimeId, checkTableAction.Speech.OrElse(null), string.Empty, true, token);
                }
            }

            await UniTask.Yield();
        }

        /// <summary>
        /// The clothing button is enabled only while the patient is naked. The sitting button is
        /// disabled once the patient is already in the SitDown pose.
        /// </summary>
        private void EnableOrDisablePatientState()
        {
            PatientController patientController = _diagnosticController.assets.patientController;
            if (_checkBoxClothesUp != null)
            {
                if (patientController.IsNaked)
                {
                    _checkBoxClothesUp.Enable();
                }
                else
                {
                    _checkBoxClothesUp.Disable();
                }
            }

            CheckBoxBigButton checkBoxBigButton = _currentButtons.FirstOrDefault(x => x.Value is EndingButton && (EndingButton)x.Value == EndingButton.PatientSitDown);

            if (checkBoxBigButton == null)
            {
                return;
            }
            
            if (patientController.CurrentPosition == PatientPose.SitDown)
            {
                checkBoxBigButton.Disable();
            }
            else
            {
                checkBoxBigButton.Enable();
            }
        }

        public override void Lock()
        {
            // Does nothing when the stage button is already disabled, so Unlock will not later
            // re-enable a button that this method never disabled.
            if (!_isLocked && _scenarioStepButton.IsEnabled)
            {
                _scenarioStepButton.Disable(false);
                _isLocked = true;
            }
        }

        public override void Unlock()
        {
            if (_isLocked)
            {
                _scenarioStepButton.Enable();
                _isLocked = false;
                // Restores the button's mark when the stage was visible at the time it was locked.
                if (_isActive)
                {
                    _scenarioStepButton.Mark();
                }
            }
        }
    }
}
