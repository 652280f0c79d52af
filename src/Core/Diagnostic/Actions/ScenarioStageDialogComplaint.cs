/*
 * Runs a dialog stage in which each registered check-up becomes a checkbox in the shared left data
 * window, paired with an async interaction to play. GenerateCheckButton creates the hidden
 * checkbox and stores it with its function. SetVisible shows the checkboxes and binds the window's
 * two buttons to ExecuteSelectedEvents, which runs every marked pair in list order, then destroys
 * its checkbox and drops it from the lists. TrySyncUiWithRegisteredAnswer does the same for one
 * check-up id without needing a mark. _elementsUI, _eventPack and _markedUnconfirmedCheckBoxes are
 * kept in step, and OnEnd fires once no checkboxes remain.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Core.Books;
using Core.Books.V2;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.ScenarioUI;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Signals;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Supyrb;

namespace Core.Diagnostic.Actions
{
    public class ScenarioStageDialogComplaint : ScenarioStage
    {
        private readonly DataWindowUniversal _dataWindowUniversalLeft;
        private readonly DiagnosticController _diagnosticController;

        private readonly List<GameObject> _elementsUI = new List<GameObject>();
        /// <summary>
        /// Each entry pairs the interaction to run with the checkbox that selects it; list order is
        /// the order ExecuteSelectedEvents plays them, and an entry is removed once its interaction
        /// has finished.
        /// </summary>
        private readonly List<(Func<CancellationToken, UniTask>, CheckBoxBigButton)> _eventPack = new List<(Func<CancellationToken, UniTask> func, CheckBoxBigButton checkBox)>();

        private readonly IpadUniversal _iIpadUniversal;
        private readonly List<GameObject> _iPadUIelements = new List<GameObject>();
        private readonly PatientController _patientController;
        /// <summary>
        /// Drives whether the window's two buttons are enabled: every checkbox is added when
        /// created, then PressedCheckBox adds or removes it as its mark changes.
        /// </summary>
        private readonly List<CheckBoxBigButton> _markedUnconfirmedCheckBoxes = new List<CheckBoxBigButton>();
        private readonly ScenarioStageButton _scenarioStepButton;
        private readonly Speaker _speaker;
        private bool _isActive;
        /// <summary>
        /// Set by the first GenerateTextIPad call so the iPad title is generated only once.
        /// </summary>
        private bool _isIPadTitleGenerated;
        /// <summary>
        /// Set only by Lock, so Unlock re-enables the step button only when this stage disabled it.
        /// </summary>
        private bool _isLocked;
        /// <summary>
        /// Raised with false when TrySyncUiWithRegisteredAnswer removes the last checkbox and with
        /// true from Disable; the main panel reads the flag as whether to show itself again.
        /// </summary>
        public Action<bool> OnEnd { get; set; }

        /// <summary>
        /// The step button is enabled and its chosen status cleared here, and the left window and
        /// iPad are fetched once and reused for the stage's lifetime.
        /// </summary>
        public ScenarioStageDialogComplaint(ScenarioStageButton scenarioStepButton, Speaker speaker, DiagnosticController diagnosticController)
        {
            _diagnosticController = diagnosticController;
            _speaker = speaker;
            _patientController = _diagnosticController.assets.patientController;
            _scenarioStepButton = scenarioStepButton;
            _scenarioStepButton.Enable();
            _scenarioStepButton.ResetChoosenStatus();
            _dataWindowUniversalLeft = _diagnosticController.GetDataWindowUniversal_Left();
            _iIpadUniversal = _diagnosticController.GetIPadUniversal();
        }

        /// <summary>
        /// Plays the interaction for the checkbox whose id equals checkUpRef.Id with the patient's
        /// skip-dialog mode on, then removes that checkbox as a confirmed one would be. Returns
        /// false with nothing changed when no checkbox has that id. Unlike ExecuteSelectedEvents it
        /// ignores the mark, does not lock the UI and does not call Disable.
        /// </summary>
        public async UniTask<bool> TrySyncUiWithRegisteredAnswer(CheckUpRef checkUpRef)
        {
            var targetButton = _eventPack?.Select(e => e.Item2).FirstOrDefault(b => b.id == checkUpRef.Id);
            if (targetButton == null)
            {
                return false;
            }

            _patientController.SetSkipDialogModeEnabled(true);

            var item = _eventPack.First(e => e.Item2 == targetButton);
            await item.Item1.Invoke(CancellationToken.None);

            RemoveUIElement(item.Item2.gameObject);
            _markedUnconfirmedCheckBoxes.Remove(item.Item2);
            var index = _eventPack.IndexOf(item);
            RemoveExecutedEventFromList(index);

            _patientController.SetSkipDialogModeEnabled(false);

            if (!_elementsUI.Any())
            {
                OnEnd?.Invoke(false);
            }

            return true;
        }

        /// <summary>
        /// The button handlers are replaced by assignment, so the stage most recently shown is the
        /// one the window's buttons act on; the left button plays answers aloud and the right one
        /// silently.
        /// </summary>
        public override void SetVisible(bool val)
        {
            _isActive = val;
            if (val)
            {
                _dataWindowUniversalLeft.SetTitleLeftButton(TextData.Get(358));
                _dataWindowUniversalLeft.SetTitleRightButton(TextData.Get(359));

                _dataWindowUniversalLeft.SetVisibilityLeftButton(true);
                _dataWindowUniversalLeft.SetVisibilityRightButton(true);

                _dataWindowUniversalLeft.OnPressLeftButton = () => { ExecuteSelectedEvents(false).Forget(); };
                _dataWindowUniversalLeft.OnPressRightButton = () => { ExecuteSelectedEvents(true).Forget(); };
                CheckAndUnlockButtons_leftWindow();
            }

            // Checkboxes are created inactive, so they appear only through this loop.
            foreach (var ui in _elementsUI)
            {
                ui.SetActive(val);
            }

            _dataWindowUniversalLeft.SetTopPanelStatus(false);
            _dataWindowUniversalLeft.SetVisibility(val, this);
        }

        /// <summary>
        /// The checkbox text is the check-up's details, or empty when there are none, and its id
        /// and GameObject name are the check-up id, which TrySyncUiWithRegisteredAnswer later
        /// matches against.
        /// </summary>
        public void GenerateCheckButton(CheckUpRef checkUp,
                                        Func<CancellationToken, UniTask> interactionAsyncFunction)
        {
            var id = checkUp.Id;
            var text = checkUp.Details.OrElse(string.Empty);
            
                var checkBoxButton = _dataWindowUniversalLeft.GenerateCheckBox(text, 0, true,
                                                                               DataWindowUniversal.CheckBoxState
                                                                                                  .All, false, id);

                _elementsUI.Add(checkBoxButton.gameObject);
                checkBoxButton.gameObject.name = id;
                checkBoxButton.gameObject.SetActive(false);

                _eventPack.Add((interactionAsyncFunction, checkBoxButton));
                _markedUnconfirmedCheckBoxes.Add(checkBoxButton);
                // The lambda captures this checkbox, so each press updates the mark list for its
                // own button.
                checkBoxButton.OnPress += () => { PressedCheckBox(checkBoxButton); };
        }

        /// <summary>
        /// Does nothing when no checkbox is marked. Otherwise hides the window, locks the UI and
        /// plays each marked interaction in turn, with skip-dialog mode set to isSilent.
        /// </summary>
        private async UniTaskVoid ExecuteSelectedEvents(bool isSilent,
                                                        CancellationToken token = default(CancellationToken))
        {
            if (!_eventPack.Any(x => x.Item2.IsMarked))
            {
                return;
            }

            // Counts down once per played interaction, so it reaches 0 only when every pair
            // present at the start was played: three pairs all marked give 0 and ShowHistoryB
            // runs, two of three give 1 and it does not.
            var startCount = _eventPack.Count;
            _speaker.StopSpeaking();
            if (_diagnosticController.messageHintController.IsActive)
            {
                _diagnosticController.messageHintController.SkipCurrentAction(true);
            }

            SetVisible(false);
            
            _patientController.SetSkipDialogModeEnabled(isSilent);

            _diagnosticController.LockUI();

            // Iterates a snapshot because entries are removed from _eventPack inside the loop.
            foreach (var item in _eventPack.ToArray())
            {
                if (item.Item2 == null)
                {
                    continue;
                }

                // Skips pairs whose checkbox was already removed, for example by
                // TrySyncUiWithRegisteredAnswer while an earlier interaction was being awaited.
                if (!_elementsUI.Contains(item.Item2.gameObject))
                {
                    continue;
                }

                if (!item.Item2.IsMarked)
                {
                    continue;
                }

                await item.Item1.Invoke(token);

                // If the controller stops during an interaction, the method returns at once
                // without restoring the window, unlocking the UI or clearing skip-dialog mode.
                if (_diagnosticController.IsLaunched == false)
                {
                    return;
                }

                var index = _eventPack.IndexOf(item);
                // The index is -1 when the entry was already removed during the await, so nothing
                // is removed twice.
                if (index >= 0)
                {
                    RemoveUIElement(item.Item2.gameObject);
                    _markedUnconfirmedCheckBoxes.Remove(item.Item2);
                    RemoveExecutedEventFromList(index);
                }

                startCount--;
            }

            if (startCount == 0)
            {
                _diagnosticController.ShowHistoryB();
            }

            // The window state is settled before the UI is unlocked and skip-dialog mode is turned
            // off.
            ShowOrBlockWindow();
            _diagnosticController.UnlockUI(true);
            DisableSkipDialog();
        }

        private void DisableSkipDialog()
        {
            _patientController.SetSkipDialogModeEnabled(false);
        }

        private void RemoveExecutedEventFromList(int index)
        {
            _eventPack.RemoveAt(index);
        }

        private void RemoveUIElement(GameObject gameObject)
        {
            _elementsUI.Remove(gameObject);
            UnityEngine.Object.Destroy(gameObject);
        }

        /// <summary>
        /// Shows the window again with the cursor when checkboxes remain, otherwise calls Disable,
        /// which raises OnEnd(true). The buttons are also disabled when no marked checkbox is left.
        /// </summary>
        private void ShowOrBlockWindow()
        {
            if (_elementsUI.Any())
            {
                SetVisible(true);
                Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
            }
            else
            {
                Disable();
            }

            if (_markedUnconfirmedCheckBoxes.Any())
            {
                return;
            }

            _dataWindowUniversalLeft.DisableRightButton();
            _dataWindowUniversalLeft.DisableLeftButton();
        }

        /// <summary>
        /// Does not hide the window or destroy checkboxes; it only clears the flags and notifies
        /// listeners.
        /// </summary>
        public override void Disable()
        {
            _isActive = false;
            _isLocked = false;
            _diagnosticController.ShowHistoryB();
            OnEnd?.Invoke(true);
        }

        /// <summary>
        /// Only the lists of marks, events and UI elements are cleared, so the iPad title flag
        /// keeps its old value.
        /// </summary>
        public override void Reset()
        {
            _markedUnconfirmedCheckBoxes.Clear();
            _eventPack.Clear();
            _isLocked = false;
            ResetUI();
        }

        private void ResetUI()
        {
            // The null checks rely on Unity's overloaded equality, which also treats destroyed
            // objects as null, so elements already destroyed are skipped.
            foreach (var uiElement in _elementsUI)
            {
                if (uiElement == null)
                {
                    continue;
                }

                UnityEngine.Object.Destroy(uiElement);
            }

            foreach (var ipadUI in _iPadUIelements)
            {
                if (ipadUI == null)
                {
                    continue;
                }

                UnityEngine.Object.Destroy(ipadUI.gameObject); // clear UI
            }

            _elementsUI.Clear();
            _iPadUIelements.Clear();
        }

        private void CheckAndUnlockButtons_leftWindow()
        {
            // Buttons are enabled only when at least one tracked checkbox is still alive;
            // destroyed ones compare equal to null and do not count.
            if (_markedUnconfirmedCheckBoxes.Any(x => x != null))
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
            if (checkBoxButton.IsMarked)
            {
                _markedUnconfirmedCheckBoxes.Add(checkBoxButton);
            }
            else
            {
                _markedUnconfirmedCheckBoxes.Remove(checkBoxButton);
            }

            CheckAndUnlockButtons_leftWindow();
        }

        /// <summary>
        /// Uses labelId so a later call with the same id can update an existing text. Only non-null
        /// results are kept, and ResetUI destroys them.
        /// </summary>
        public void GenerateTextIPad(string text, string labelId)
        {
            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
            if (_isIPadTitleGenerated == false)
            {
                _isIPadTitleGenerated = true;
                var iPadUiElement = _iIpadUniversal.GenerateTitle(TextData.Get(107), "complaint");
                _iPadUIelements.Add(iPadUiElement);
            }

            var iPadUIelement = _iIpadUniversal.GenerateOrUpdateText(text, "complaint", labelId);

            if (iPadUIelement != null)
            {
                _iPadUIelements.Add(iPadUIelement);
            }
        }

        /// <summary>
        /// Does nothing when already locked or when the step button is not enabled.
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
        /// The step button is marked again only while the stage is visible.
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
