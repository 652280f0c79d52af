/*
 * Runs one diagnostic scenario stage in which each anamnesis item appears as a checkbox in the
 * left data window, paired with an async action. GenerateCheckButton adds each pair to _eventPack,
 * _elementsUI and _markedUnconfirmedCheckBoxes. The two window buttons run every marked action in
 * list order, either voiced or silent. Each action that finishes destroys its checkbox and removes
 * it from all three lists. TrySyncUiWithRegisteredAnswer runs a single action by id instead, and
 * once no checkbox is left the stage ends through OnEnd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Books;
using Core.Books.V2;
using Core.Diagnostic.Actions;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using Core.Signals;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Supyrb;

namespace Core.Diagnostic.Actions {
    public class ScenarioStageDialogAnamnesisLife : ScenarioStage {
        private readonly DataWindowUniversal _dataWindowUniversalLeft;
        private readonly DiagnosticController _diagnosticController;
        private readonly IpadUniversal _iIpadUniversal;
        private readonly PatientController _patientController;
        private readonly ScenarioStageButton _scenarioStepButton;
        private readonly Speaker _speaker;
        private bool _isActive;
        private bool _isIPadTitleGenerated;
        private bool _isLocked;
        public Action<bool> OnEnd { get; set; }

        private readonly List<GameObject> _elementsUI = new List<GameObject>();

        /// <summary>
        /// Pairs each action with its checkbox. List order is execution order, and an entry is
        /// removed by index only after its action has completed.
        /// </summary>
        private readonly List<(Func<CancellationToken, UniTask>, CheckBoxBigButton)> _eventPack =
            new List<(Func<CancellationToken, UniTask>, CheckBoxBigButton)>();

        /// <summary>
        /// Every generated checkbox starts here, and PressedCheckBox then mirrors its marked state.
        /// While any non-null entry remains, both window buttons stay enabled.
        /// </summary>
        private readonly List<CheckBoxBigButton> _markedUnconfirmedCheckBoxes = new List<CheckBoxBigButton>();

        public ScenarioStageDialogAnamnesisLife(ScenarioStageButton scenarioStepButton, Speaker speaker,
            DiagnosticController diagnosticController) {
            _diagnosticController = diagnosticController;
            _speaker = speaker;
            _patientController = _diagnosticController.assets.patientController;

            _scenarioStepButton = scenarioStepButton;
            _scenarioStepButton.Enable();
            
            _dataWindowUniversalLeft = _diagnosticController.GetDataWindowUniversal_Left();
            _iIpadUniversal = _diagnosticController.GetIPadUniversal();
        }

        /// <summary>
        /// When showing, binds the left button to a voiced run and the right button to a silent
        /// run, then refreshes whether they are enabled. The handlers are assigned rather than
        /// added, so calling this again replaces them instead of stacking them.
        /// </summary>
        public override void SetVisible(bool val) {
            _isActive = val;

            if (val) {
                _dataWindowUniversalLeft.SetTitleLeftButton(TextData.Get(358));
                _dataWindowUniversalLeft.SetTitleRightButton(TextData.Get(359));

                _dataWindowUniversalLeft.SetVisibilityLeftButton(true);
                _dataWindowUniversalLeft.SetVisibilityRightButton(true);

                _dataWindowUniversalLeft.OnPressLeftButton = () => {
                    ExecuteSelectedEvents(isSilent: false).Forget();
                };
                
                _dataWindowUniversalLeft.OnPressRightButton = () => {
                    ExecuteSelectedEvents(isSilent: true).Forget();
                };

                CheckAndUnlockButtons_leftWindow();
            }

            foreach (GameObject b in _elementsUI) {
                b.SetActive(val);
            }
            _dataWindowUniversalLeft.SetTopPanelStatus(false);
            _dataWindowUniversalLeft.SetVisibility(val, this);
        }

        /// <summary>
        /// Finds the checkbox whose id equals checkUpRef.Id and returns false if there is none, for
        /// example when that item was already executed. Otherwise it runs the action with
        /// skip-dialog mode on and no cancellation, and removes it the same way a batch run would.
        /// It reports OnEnd(false) when it removes the last element, whereas Disable reports true.
        /// </summary>
        public async UniTask<bool> TrySyncUiWithRegisteredAnswer(CheckUpRef checkUpRef) {
            CheckBoxBigButton targetButton = _eventPack
                ?.Select(e => e.Item2)
                .FirstOrDefault(b => b.id == checkUpRef.Id);
            
            if (targetButton == null) {
                return false;
            }
            
            _patientController.SetSkipDialogModeEnabled(true);
            
            // targetButton was just taken from _eventPack, so First finds its entry.
            var item = _eventPack.First(e => e.Item2 == targetButton);
            await item.Item1(CancellationToken.None);

            RemoveUIElement(item.Item2.gameObject);
            _markedUnconfirmedCheckBoxes.Remove(item.Item2);
            // The index is read after the await, so it reflects the list as it stands once the
            // action has run.
            int itemIndex = _eventPack.IndexOf(item);
            RemoveExecutedEventFromList(itemIndex);

            _patientController.SetSkipDialogModeEnabled(false);
            if (!_elementsUI.Any()) {
                OnEnd?.Invoke(obj: false);
            }

            return true;
        }

        /// <summary>
        /// The label comes from Details, or is empty if Details is absent. The object is named
        /// after the id and stays hidden until SetVisible(true) shows it.
        /// </summary>
        public void GenerateCheckButton(CheckUpRef checkUp, Func<CancellationToken, UniTask> iEnumeratorEvent) {
            string text = checkUp.Details.OrElse(string.Empty);
            string id = checkUp.Id;
            CheckBoxBigButton checkBoxButton = _dataWindowUniversalLeft.GenerateCheckBox(text, 0, true,
                DataWindowUniversal.CheckBoxState.All, false, id);

            _elementsUI.Add(checkBoxButton.gameObject);
            checkBoxButton.gameObject.name = id;
            checkBoxButton.gameObject.SetActive(false);

            _eventPack.Add((iEnumeratorEvent, checkBoxButton));
            _markedUnconfirmedCheckBoxes.Add(checkBoxButton);

            checkBoxButton.OnPress += () => { PressedCheckBox(checkBoxButton); };
        }

        /// <summary>
        ///     execute all marked events
        /// </summary>
        private async UniTaskVoid ExecuteSelectedEvents(bool isSilent, CancellationToken token = default) {
            // If nothing is marked, pressing a button does nothing and the window stays open.
            if (!_eventPack.Any(x => x.Item2.IsMarked))
                return;
            
            // Counts down once per executed action, so zero means this batch ran every registered
            // entry. For example, 3 entries all marked end at 0 and trigger ShowHistoryB, while 3
            // entries with 2 marked end at 1.
            int startCount = _eventPack.Count;
            
            // Stops speech and skips any active hint before the window is hidden and the actions
            // start.
            _speaker.StopSpeaking();
            if (_diagnosticController.messageHintController.IsActive)
                _diagnosticController.messageHintController.SkipCurrentAction(true);
            
            SetVisible(val: false);
            _patientController.SetSkipDialogModeEnabled(isSilent);

            // Loops over a ToArray snapshot because entries are removed from _eventPack inside the
            // loop. The Contains check skips entries whose checkbox was already removed, such as
            // by TrySyncUiWithRegisteredAnswer during an earlier await.
            foreach ((Func<CancellationToken, UniTask>, CheckBoxBigButton) iEnumeratorEvent in _eventPack.ToArray()) {
                if (iEnumeratorEvent.Item2 != null && _elementsUI.Contains(iEnumeratorEvent.Item2.gameObject))
                    if (iEnumeratorEvent.Item2.IsMarked) {
                        await iEnumeratorEvent.Item1(token);

                        // If the controller stopped during the action, the method returns at once,
                        // leaving the window hidden and skip-dialog mode unchanged.
                        if (!_diagnosticController.IsLaunched) {
                            return;
                        }
                        
                        // The entry is looked up again because earlier removals shift the indexes.
                        // A result of -1 means the entry was removed elsewhere while awaiting, yet
                        // startCount is still decremented.
                        int itemIndex = _eventPack.IndexOf(iEnumeratorEvent);
                        if (itemIndex >= 0) {
                            RemoveUIElement(iEnumeratorEvent.Item2.gameObject);
                            _markedUnconfirmedCheckBoxes.Remove(iEnumeratorEvent.Item2);
                            RemoveExecutedEventFromList(itemIndex);
                        }

                        startCount -= 1;
                    }
            }
            
            if (startCount == 0) {
                _diagnosticController.ShowHistoryB();
            }
            
            // Reopens the window if checkboxes remain, otherwise ends the stage, and then leaves
            // silent mode.
            ShowOrBlockWindow();
            DisableSkipDialog();
        }

        private void DisableSkipDialog() {
            _patientController.SetSkipDialogModeEnabled(false);
        }

        private void RemoveExecutedEventFromList(int index) {
            _eventPack.RemoveAt(index);
        }

        /// <summary>
        /// Removes the object from the list before calling Destroy, because Unity completes the
        /// destruction only later in the frame.
        /// </summary>
        private void RemoveUIElement(GameObject gameObject) {
            _elementsUI.Remove(gameObject);
            UnityEngine.Object.Destroy(gameObject);
        }

        /// <summary>
        /// When checkboxes remain, shows the window and the cursor; otherwise Disable ends the
        /// stage. In both cases the buttons are disabled once no marked checkbox is left.
        /// </summary>
        private void ShowOrBlockWindow() {
            if (_elementsUI.Any()) {
                SetVisible(val: true);
                Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
            } else {
                Disable();
            }

            if (_markedUnconfirmedCheckBoxes.Any()) {
                return;
            }

            _dataWindowUniversalLeft.DisableRightButton();
            _dataWindowUniversalLeft.DisableLeftButton();
        }

        /// <summary>
        /// Clears the flags, shows history and reports OnEnd(true). The checkbox lists are left
        /// intact; only Reset clears them.
        /// </summary>
        public override void Disable() {
            _isActive = false;
            _isLocked = false;
            _diagnosticController.ShowHistoryB();
            OnEnd?.Invoke(obj: true);
        }

        /// <summary>
        /// Clears the ticked list and _eventPack and destroys the checkboxes.
        /// </summary>
        public override void Reset() {
            // Clears the data lists before ResetUI destroys their objects, so no entry points at a
            // destroyed checkbox.
            if (_markedUnconfirmedCheckBoxes.Any()) _markedUnconfirmedCheckBoxes.Clear();
            _eventPack.Clear();
            _isLocked = false;
            ResetUI();
        }

        private void ResetUI() {
            foreach (GameObject gameObject in _elementsUI) {
                // Destroyed Unity objects compare equal to null, so entries that were already
                // destroyed are skipped.
                if (gameObject != null) UnityEngine.Object.Destroy(gameObject);
            }

            _elementsUI.Clear();
        }

        private void CheckAndUnlockButtons_leftWindow() {
            // Because of Unity's null equality, destroyed checkboxes do not keep the buttons
            // enabled.
            if (_markedUnconfirmedCheckBoxes.Any(x => x != null)) {
                _dataWindowUniversalLeft.EnableRightButton();
                _dataWindowUniversalLeft.EnableLeftButton();
            } else {
                _dataWindowUniversalLeft.DisableRightButton();
                _dataWindowUniversalLeft.DisableLeftButton();
            }
        }

        /// <summary>
        /// Runs on every press and copies the checkbox's current IsMarked into the list, then
        /// updates the window buttons to match.
        /// </summary>
        private void PressedCheckBox(CheckBoxBigButton checkBoxButton) {
            if (checkBoxButton.IsMarked) {
                _markedUnconfirmedCheckBoxes.Add(checkBoxButton);
            } else {
                _markedUnconfirmedCheckBoxes.Remove(checkBoxButton);
            }

            CheckAndUnlockButtons_leftWindow();
        }

        public void GenerateTextIPad(string text) {
            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
            // The title is generated only once per stage instance, since neither Reset nor Disable
            // clears this flag.
            if (!_isIPadTitleGenerated) {
                _isIPadTitleGenerated = true;
                _iIpadUniversal.GenerateTitle(TextData.Get(176), "anamnesisLife");
            }

            _iIpadUniversal.GenerateText(text, "anamnesisLife", false);
        }

        public override void Lock() {
            // Does nothing if already locked or if the step button is already disabled, so Unlock
            // re-enables only a button that Lock itself disabled.
            if (_isLocked || !_scenarioStepButton.IsEnabled) return;
            _scenarioStepButton.Disable(false);
            _isLocked = true;
        }

        public override void Unlock() {
            if (!_isLocked)
                return;
            _scenarioStepButton.Enable();
            _isLocked = false;
            // Marks the step button again only while the stage is visible.
            if (_isActive)
                _scenarioStepButton.Mark();
        }
    }
}
