/*
 * Runs the disease-history dialog step: each question arrives through GenerateCheckButton as a
 * checkbox in the left data window, paired with an async action, and the window's two buttons play
 * every ticked action in list order. The right button runs them with patient dialog skipped, the
 * left with it shown. Each finished action's checkbox is destroyed and dropped from all lists, so
 * it cannot run again. Answers registered elsewhere can run and remove their checkbox through
 * TrySyncUiWithRegisteredAnswer. Once no checkbox remains, Disable raises OnEnd(true), while
 * GenerateTextIPad writes the answers to the tablet under a single title.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Books;
using Core.Books.V2;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using Core.SpeechKit;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;

#endregion

namespace Core.Diagnostic.Actions
{
    public class ScenarioStageDialogAnamnesisDisease : ScenarioStage
    {
        /// <summary>
        /// Checkbox objects still on screen; a checkbox counts as pending only while its object is
        /// in this list.
        /// </summary>
        private readonly List<GameObject> _elementsUI = new();

        /// <summary>
        /// Each pending action paired with its checkbox; entries are removed by index once the
        /// action has run.
        /// </summary>
        private readonly List<(Func<CancellationToken, UniTask>, CheckBoxBigButton)> _eventPack = new();

        private readonly DataWindowUniversal _dataWindowUniversalLeft;

        private readonly DiagnosticController _diagnosticController;

        private readonly List<GameObject> _iPadUIelements = new();

        private readonly IpadUniversal _iIpadUniversal;

        /// <summary>
        /// Checkboxes that keep the two action buttons enabled; a new checkbox is added here when
        /// it is generated, not only when ticked.
        /// </summary>
        private readonly List<CheckBoxBigButton> _markedUnconfirmedCheckBoxes = new();

        private readonly PatientController _patientController;

        private readonly ScenarioStageButton _scenarioStepButton;

        private readonly Speaker _speaker;

        private bool _isActive;

        private bool _isIPadTitleGenerated;

        private bool _isLocked;

        /// <summary>
        /// Checkbox whose action is awaited right now, or null between actions; it stops a sync
        /// from running the same action twice.
        /// </summary>
        private CheckBoxBigButton _runningCheckBox;

        /// <summary>
        /// Whether the current batch skips dialog, so a sync can restore that mode after its own
        /// run.
        /// </summary>
        private bool _isRunSilent;

        public ScenarioStageDialogAnamnesisDisease(ScenarioStageButton scenarioStepButton, Speaker speaker, DiagnosticController diagnosticController)
        {
            _diagnosticController = diagnosticController;
            _speaker = speaker;
            _patientController = _diagnosticController.assets.patientController;
            _scenarioStepButton = scenarioStepButton;
            _scenarioStepButton.Enable();
            _dataWindowUniversalLeft = _diagnosticController.GetDataWindowUniversal_Left();
            _iIpadUniversal = _diagnosticController.GetIPadUniversal();
        }

        /// <summary>
        /// Raised with true from Disable once the stage ends, and with false when a sync removes
        /// the last checkbox.
        /// </summary>
        public Action<bool> OnEnd { get; set; }

        public override void SetVisible(bool val)
        {
            _isActive = val;
            if (val)
            {
                _dataWindowUniversalLeft.SetTitleLeftButton(TextData.Get(358));
                _dataWindowUniversalLeft.SetTitleRightButton(TextData.Get(359));
                _dataWindowUniversalLeft.SetVisibilityLeftButton(true);
                _dataWindowUniversalLeft.SetVisibilityRightButton(true);

                // Left runs the ticked actions with dialog shown, right with dialog skipped;
                // Forget discards the returned task.
                _dataWindowUniversalLeft.OnPressLeftButton = () => { ExecuteSelectedEvents(false).Forget(); };
                _dataWindowUniversalLeft.OnPressRightButton = () => { ExecuteSelectedEvents(true).Forget(); };
                CheckAndUnlockButtons_leftWindow();
            }

            foreach (GameObject uiElement in _elementsUI)
            {
                uiElement.SetActive(val);
            }

            // The top panel is hidden on both show and hide.
            _dataWindowUniversalLeft.SetTopPanelStatus(false);
            _dataWindowUniversalLeft.SetVisibility(val, this);
        }

        public async UniTask<bool> TrySyncUiWithRegisteredAnswer(CheckUpRef checkUpRef)
        {
            // The null-conditional does not guard against null entries, since the lambda reads
            // b.id directly.
            CheckBoxBigButton targetButton = _eventPack?.Select(e => e.Item2).FirstOrDefault(b => b.id == checkUpRef.Id);
            if (targetButton == null) return false;
            // A checkbox already running is left to the loop in ExecuteSelectedEvents, which
            // removes it after its await.
            if (targetButton == _runningCheckBox) return true;
            _patientController.SetSkipDialogModeEnabled(true);
            (Func<CancellationToken, UniTask> evt, CheckBoxBigButton ui) checkBox = _eventPack.First(e => e.Item2 == targetButton);
            await checkBox.evt(CancellationToken.None);
            RemoveUIElement(checkBox.ui.gameObject);
            _markedUnconfirmedCheckBoxes.Remove(checkBox.ui);
            int indexCheckUp = _eventPack.IndexOf(checkBox);
            RemoveExecutedEventFromList(indexCheckUp);
            // Skip mode returns to the running batch's setting, or turns off if no batch is
            // running.
            _patientController.SetSkipDialogModeEnabled(_runningCheckBox != null && _isRunSilent);
            if (!_elementsUI.Any()) OnEnd?.Invoke(false);
            return true;
        }

        public void GenerateCheckButton(CheckUpRef checkUp, Func<CancellationToken, UniTask> iEnumeratorEvent)
        {
            string localizedText = checkUp.Details.OrElse(string.Empty);
            string identifier = checkUp.Id;
            // The checkbox id is the check-up id, which TrySyncUiWithRegisteredAnswer uses to find
            // it later.
            CheckBoxBigButton checkBoxButton = _dataWindowUniversalLeft.GenerateCheckBox(localizedText, 0, true, DataWindowUniversal.CheckBoxState.All, false, identifier);
            _elementsUI.Add(checkBoxButton.gameObject);
            checkBoxButton.gameObject.name = identifier;
            // Created hidden; SetVisible(true) shows it with the rest of the list.
            checkBoxButton.gameObject.SetActive(false);
            _eventPack.Add((iEnumeratorEvent, checkBoxButton));
            checkBoxButton.OnPress += () => { PressedCheckBox(checkBoxButton); };
            _markedUnconfirmedCheckBoxes.Add(checkBoxButton);
        }

        private async UniTaskVoid ExecuteSelectedEvents(bool isSilent, CancellationToken token = default)
        {
            // Does nothing unless at least one checkbox is ticked.
            if (!_eventPack.Any(x => x.Item2.IsMarked)) return;

            // Counts down per executed action; reaching 0 means every action ran. With 3 actions
            // all ticked it ends at 0; with 2 of 3 ticked it ends at 1.
            int startCount = _eventPack.Count;
            _speaker.StopSpeaking();
            if (_diagnosticController.messageHintController.IsActive)
            {
                _diagnosticController.messageHintController.SkipCurrentAction(true);
            }

            // The window stays hidden while actions play and is restored by ShowOrBlockWindow.
            SetVisible(false);

            _patientController.SetSkipDialogModeEnabled(isSilent);
            _isRunSilent = isSilent;
            // A snapshot is iterated because entries are removed during the loop; the _elementsUI
            // check skips entries a sync removed meanwhile.
            foreach (var eventData in _eventPack.ToArray())
            {
                if (eventData.Item2 != null
                    && _elementsUI.Contains(eventData.Item2.gameObject)
                    && eventData.Item2.IsMarked)
                {
                    _runningCheckBox = eventData.Item2;
                    await eventData.Item1(token);
                    _runningCheckBox = null;
                    // If the controller stopped during the action, the method returns with the
                    // checkbox kept and skip mode unchanged.
                    if (!_diagnosticController.IsLaunched) return;
                    RemoveUIElement(eventData.Item2.gameObject);
                    _markedUnconfirmedCheckBoxes.Remove(eventData.Item2);
                    // The tuple compares by delegate and checkbox, so IndexOf finds the entry's
                    // current index after earlier removals.
                    int indexCheckUp = _eventPack.IndexOf(eventData);
                    RemoveExecutedEventFromList(indexCheckUp);
                    startCount -= 1;
                }
            }

            if (startCount == 0)
            {
                // Runs only when every action of the list was executed in this batch.
                _diagnosticController.ShowHistoryB();
            }

            DisableSkipDialog();
            ShowOrBlockWindow();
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
        /// Reopens the window while checkboxes remain, otherwise ends the stage through Disable.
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

            // With no checkbox left in the marked list, both action buttons are disabled.
            if (_markedUnconfirmedCheckBoxes.Any()) return;
            _dataWindowUniversalLeft.DisableRightButton();
            _dataWindowUniversalLeft.DisableLeftButton();
        }

        public override void Disable()
        {
            _isActive = false;
            _isLocked = false;
            // Ending the stage also calls ShowHistoryB and reports true through OnEnd.
            _diagnosticController.ShowHistoryB();
            OnEnd?.Invoke(true);
        }

        public override void Reset()
        {
            // Reset drops all pending ticks and destroys every checkbox and tablet entry.
            // _eventPack is cleared as well.
            _markedUnconfirmedCheckBoxes.Clear();
            _eventPack.Clear();
            _isLocked = false;
            ResetUI();
        }

        private void ResetUI()
        {
            // The next GenerateTextIPad call writes the tablet title again.
            _isIPadTitleGenerated = false;
            foreach (GameObject gameObj in _elementsUI)
            {
                // Entries may already be destroyed by Unity, so null objects are skipped.
                if (gameObj != null)
                {
                    UnityEngine.Object.Destroy(gameObj);
                }
            }

            foreach (GameObject gameObj in _iPadUIelements)
            {
                if (gameObj != null)
                {
                    UnityEngine.Object.Destroy(gameObj);
                }
            }

            _elementsUI.Clear();
            _iPadUIelements.Clear();
        }

        private void CheckAndUnlockButtons_leftWindow()
        {
            // Null entries do not count, so destroyed checkboxes leave the buttons disabled.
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
            // Called after the checkbox's own press handling, so IsMarked holds the new state.
            if (checkBoxButton.IsMarked)
                _markedUnconfirmedCheckBoxes.Add(checkBoxButton);
            else
                _markedUnconfirmedCheckBoxes.Remove(checkBoxButton);

            CheckAndUnlockButtons_leftWindow();
        }

        public void GenerateTextIPad(string text)
        {
            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
            GameObject ipadUIelement;

            // The title is added only before the first text after construction or Reset.
            if (!_isIPadTitleGenerated)
            {
                _isIPadTitleGenerated = true;
                GameObject ipadTitle = _iIpadUniversal.GenerateTitle(TextData.Get(177), "anamnesisDisease");
                _iPadUIelements.Add(ipadTitle);
            }

            // Title and texts share the tag used for this stage's tablet section.
            ipadUIelement = _iIpadUniversal.GenerateText(text, "anamnesisDisease");
            _iPadUIelements.Add(ipadUIelement);

            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
        }

        public override void Lock()
        {
            // Locks only an unlocked stage whose step button is still enabled, so a disabled
            // button is never recorded as locked.
            if (_isLocked || !_scenarioStepButton.IsEnabled) return;
            _scenarioStepButton.Disable();
            _isLocked = true;
        }

        public override void Unlock()
        {
            if (!_isLocked) return;
            _scenarioStepButton.Enable();
            _isLocked = false;
            // The step button is marked again only when the stage is visible.
            if (_isActive)
            {
                _scenarioStepButton.Mark();
            }
        }
    }
}
