/*
 * Runs the percussion instrument of a diagnostic scenario. It builds one system button for each
 * contact point group that has checkups under the fixed group id "6067". Pressing a button starts
 * that system's examination on the patient, and the right data window then shows the checkups and
 * descriptions that come back, while answers and iPad result lines are recorded. The constructor
 * indexes the group's checkups by contact point group, and the left buttons later depend on that
 * index. Activate subscribes two callbacks on the physical exam controller, builds the buttons
 * once and re-presses the last system; those callbacks filter by `_currentSystemID`, which a
 * button press sets. Deactivate hides everything and awaits a forced mode exit, while Reset
 * destroys the generated UI so the next Activate rebuilds it.
 */
using Supyrb;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.ScenarioUI.Components.PanelOnlyButtons;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelInstruments;
using Core.Signals;
using System;
using Core.Common;
using Cysharp.Threading.Tasks;
using Core.Books.V2;
using TMPro;
using Core.Books;

namespace Core.Diagnostic.Actions
{
    public class ScenarioInstrumentPercussion : ScenarioInstrument
    {
        private readonly DataWindowUniversal _dataWindowUniversalLeft;
        private readonly DataWindowUniversal _dataWindowUniversalRight;
        private readonly IpadUniversal _iIpadUniversal;
        public readonly InstrumentButton InstrumentButton;
        private readonly PatientController _patient;
        /// <summary>
        /// System buttons made by `GeneratePanelButtonsIfThereIsNoSectionInScenario`, in group
        /// order. `ActivateLastSystem` searches them and Reset clears them.
        /// </summary>
        private readonly List<PanelButton> _elementsUILeft = new List<PanelButton>();
        /// <summary>
        /// Every title and text object made for the right window, in creation order. It is a flat
        /// list, so `HideUIElements_rightWindow` can hide them without going through the
        /// per-checkup map.
        /// </summary>
        private readonly List<GameObject> _elementsUIRightWindow = new List<GameObject>();
        /// <summary>
        /// Keyed by the parent checkup id; the value is the name of the matched child checkup when
        /// the result is abnormal. A repeated result overwrites the earlier entry.
        /// </summary>
        public readonly Dictionary<string, string> UserSelectedAnswerTextByCheckUpId = new Dictionary<string, string>();
        /// <summary>
        /// Per-checkup cache of its title and description objects. A checkup that comes back again
        /// is re-shown from here instead of being generated twice.
        /// </summary>
        private readonly Dictionary<CheckUpRef, List<GameObject>> _elementsUIByKeyRightWindow = new Dictionary<CheckUpRef, List<GameObject>>();
        /// <summary>
        /// One iPad text object per checkup id, so a later result for the same id rewrites that
        /// line instead of adding another.
        /// </summary>
        private readonly Dictionary<string, GameObject> _iPadUIelementsKeyAnswerText = new Dictionary<string, GameObject>();
        private readonly SystemsWindow _systemsWindow;
        /// <summary>
        /// Reset never clears this flag, so the iPad section title is generated at most once per
        /// instance.
        /// </summary>
        private bool _isIPadTitleGenerated;
        /// <summary>
        /// True only while Lock has disabled a button that was enabled, so Unlock re-enables only
        /// what Lock turned off.
        /// </summary>
        private bool _isLocked;
        private bool _isUIGenerated;
        private PanelButton _previousButton;
        private string _currentSystemID;
        /// <summary>
        /// Key is (contact point group id, app group id); a checkup with no group id is stored
        /// under "-".
        /// </summary>
        private Dictionary<(string, string), List<CheckUpRef>> _checkupsWithGroupCategories;

        /// <summary>
        /// The checkup index is built before the button is enabled, because the left-window button
        /// generation skips any group that is missing from it.
        /// </summary>
        public ScenarioInstrumentPercussion(InstrumentButton instrumentButton, DiagnosticController diagnosticController) : base(diagnosticController)
        {
            this.InstrumentButton = instrumentButton;

            this._systemsWindow = this.DiagnosticController.GetSystemsWindow();
            this._patient = this.DiagnosticController.assets.patientController;
            _dataWindowUniversalRight = this.DiagnosticController.GetDataWindowUniversal_Right();
            _dataWindowUniversalLeft = this.DiagnosticController.GetDataWindowUniversal_Left();
            _iIpadUniversal = this.DiagnosticController.GetIPadUniversal();

            GenerateDictionaryCheckupsOfCurrentGroup("6067");
            this.InstrumentButton.Enable();
        }

        private void GeneratePanelButtons_leftWindow()
        {
            // Only the no-section path exists, so the left window always gets one button per
            // indexed contact point group.
            GeneratePanelButtonsIfThereIsNoSectionInScenario();
        }

        /// <summary>
        /// Keeps exactly one system button marked. On the first press there is no previous button,
        /// so only the new one is marked.
        /// </summary>
        private void MarkCurrentButtonAndUnmarkPrevious(PanelButton button)
        {
            if (_previousButton != null)
            {
                _previousButton.Unmark();
            }
            button.Mark();
            _previousButton = button;
        }

        private void ShowPhysicalPoints(string key)
        {
            // Stores the pressed group in the examination state for "6067". `ActivateLastSystem`
            // reads `SelectedSystemID` back from that state to re-press the same system.
            DiagnosticController.SaveExaminationLastState("6067", key, InstrumentType.Percussion, this);
            this.DiagnosticController.physicalExamController.ChangeAppGroupIdValue(""); //сбрасываем ключ если до этого был нажат факапный тест
            this._patient.ActivateExamination("6067", key).Forget();
        }

        /// <summary>
        /// With true, this repeats the visual part of Activate but does not re-subscribe callbacks
        /// or build buttons, so Activate must have run before. With false, it hides the cached and
        /// flat right-window objects and turns off the top panel.
        /// </summary>
        public void SetExaminationStatus(bool status)
        {
            this._dataWindowUniversalRight.SetVisibility(false, this);
            this._dataWindowUniversalLeft.SetVisibility(false, this);

            if (status)
            {
                this.DiagnosticController.UnmarkAllExaminationButtons();
                this.DiagnosticController.assets.ReturnItemInHands();
                this._systemsWindow.DeactivateAllElementsInRoot();
            }

            this.InstrumentButton.ButtonUI.SetChosenStatus(status);

            SetLeftWindowsElementsUiStatus(status);
            this._systemsWindow.SetVisibility(status);
            if (status)
            {
                ActivateLastSystem();
            }
            else
            {
                HideAllUIelements_rightWindow();
                HideUIElements_rightWindow();
                _dataWindowUniversalRight.SetTopPanelStatus(false);
                _dataWindowUniversalRight.SetVisibility(false, this);
            }
        }

        /// <summary>
        /// Both windows are hidden and the instrument is marked chosen before subscribing. The
        /// reset call comes before the two `+=` so that this instrument's handlers receive the
        /// checkup info: one handler for a single result, one for a list of choices.
        /// </summary>
        public override void Activate()
        {
            this._dataWindowUniversalRight.SetVisibility(false, this);
            this._dataWindowUniversalLeft.SetVisibility(false, this);

            this._systemsWindow.DeactivateAllElementsInRoot();
            this.DiagnosticController.assets.ReturnItemInHands();

            this.DiagnosticController.UnmarkAllExaminationButtons();
            this.InstrumentButton.ButtonUI.SetChosenStatus(true);

            DiagnosticController.ResetPhysicalExamSubscribers();
            DiagnosticController.physicalExamController.OnSetCheckupInfo += GenerateOrShowUIelements_rightWindow;
            DiagnosticController.physicalExamController.OnSetChoiceCheckupInfo += GenerateOrShowUIelementsMultiple_rightWindow;

            // The left buttons are built only on the first activation, or the first one after
            // Reset; later activations just show the existing buttons again.
            if (!_isUIGenerated)
            {
                _isUIGenerated = true;
                GeneratePanelButtons_leftWindow();
            }
            else
            {
                SetLeftWindowsElementsUiStatus(true);
            }
            this._systemsWindow.SetVisibility(true);
            // Runs after the systems window is visible so the re-pressed button's handlers act on
            // shown UI.
            ActivateLastSystem();
        }

        /// <summary>
        /// Pressing a button runs its onPress handlers, which is how the last system's examination
        /// is started again. If a saved id matches no button, nothing is pressed and there is no
        /// fallback; only an empty saved id falls back to the first button that is not disabled.
        /// </summary>
        private void ActivateLastSystem()
        {
            this.DiagnosticController.assets.ReturnItemInHands();
            string lastSelectedSystem = this.DiagnosticController.GetExaminationState("6067").SelectedSystemID;
            if (!string.IsNullOrEmpty(lastSelectedSystem))
            {
                PanelButton button = _elementsUILeft.FirstOrDefault(x => x.CurrentSystemID == lastSelectedSystem);
                if (button != null)
                {
                    button.Press();
                }
            }
            else if (_elementsUILeft.Any())
            {
                PanelButton button = _elementsUILeft.FirstOrDefault(x => !x.IsDisabled());
                if (button != null)
                {
                    button.Press();
                }
            }

        }

        /// <summary>
        /// The tuple holds parallel lists that share one index i, and the loop count comes from
        /// `checkupNames`. Matches are kept only where the checkup's contact point group equals
        /// `_currentSystemID`. With several matches, one right-window button is made per match;
        /// with exactly one, it is registered directly; with none, only the window is shown.
        /// </summary>
        private void GenerateLocalPointsGroup((string appGroupId, List<UnityEngine.Events.UnityAction> actions, List<string> checkupNames,
            List<string> checkupValues, List<CheckUpRef> checkupRefs) value)
        {
            List<(CheckUpRef refs, UnityEngine.Events.UnityAction actions,
                string checkupNames, string checkupValues)> filtredCheckupsByCurrentSystemId = new List<(CheckUpRef refs, UnityEngine.Events.UnityAction actions, string checkupNames, string checkupValues)>();
            // Clears earlier buttons and hides cached checkup objects so only this group's choices
            // stay visible.
            _dataWindowUniversalRight.DeactivateAllElementsInRoot();
            HideAllUIelements_rightWindow();

            for (int i = 0; i < value.checkupNames.Count; i++)
            {
                if (value.checkupRefs[i].ContactPointGroupId.Unwrap() == _currentSystemID)
                {
                    filtredCheckupsByCurrentSystemId.Add((value.checkupRefs[i], value.actions[i], value.checkupNames[i], value.checkupValues[i]));
                }
            }

            int filtredCheckupCount = filtredCheckupsByCurrentSystemId.Count;

            // Example: with three checkups of which two belong to the current system, two buttons
            // are generated. If only one belonged, it would be registered with no button.
            if (filtredCheckupCount > 1)
            {
                foreach (var checkup in filtredCheckupsByCurrentSystemId)
                {
                    _dataWindowUniversalRight.GenerateButton(checkup.checkupNames, checkup.actions);
                }
            }
            else if (filtredCheckupCount == 1)
            {
                this.DiagnosticController.physicalExamController.RegisterCheckUp(filtredCheckupsByCurrentSystemId.First().refs);
            }

            this.DiagnosticController.HideHistoryB();
            _dataWindowUniversalRight.LastSender = this;
            _dataWindowUniversalRight.SetTopPanelStatus(false);
            _dataWindowUniversalRight.SetVisibility(true, this);
            _dataWindowUniversalRight.SetVisibilityLeftButton(false);
            _dataWindowUniversalRight.SetVisibilityRightButton(false);
        }

        /// <summary>
        /// Handles a list of choice checkups. It keeps those of the current system and, when there
        /// are several, narrows them further before picking a single registration or a button list.
        /// </summary>
        private void GenerateOrShowUIelementsMultiple_rightWindow((string appGroupId, List<UnityEngine.Events.UnityAction> actions,
            List<string> checkupNames,
            List<string> checkupValues, List<CheckUpRef> checkupRefs) value)
        {
            bool isLearningMode = DiagnosticController.IsLearningMode;
            List<(CheckUpRef refs, UnityEngine.Events.UnityAction actions,
                string checkupNames, string checkupValues)> filtredCheckupsByCurrentSystemId = new List<(CheckUpRef refs, UnityEngine.Events.UnityAction actions, string checkupNames, string checkupValues)>();

            _dataWindowUniversalRight.DeactivateAllElementsInRoot();
            // The pose name is read before the filter below, because a checkup whose value equals
            // the current pose is kept even when it passes `IsCorrect`.
            string patientPoseName = DiagnosticController.assets.patientController.GetPatientPoseName();
            HideAllUIelements_rightWindow();

            for (int i = 0; i < value.checkupNames.Count; i++)
            {
                if (value.checkupRefs[i].ContactPointGroupId.Unwrap() == _currentSystemID)
                {
                    filtredCheckupsByCurrentSystemId.Add((value.checkupRefs[i], value.actions[i], value.checkupNames[i], value.checkupValues[i]));
                }
            }

            int filtredCheckupCount = filtredCheckupsByCurrentSystemId.Count;

            // Only when more than one checkup matches the system are the values and learning-mode
            // rules applied. A single match is registered as is.
            if (filtredCheckupCount > 1)
            {
                (string appGroupId, List<UnityEngine.Events.UnityAction> actions, List<string> checkupNames,
                List<string> checkupValues, List<CheckUpRef> checkupRefs) filtredCheckUpValues = (value.appGroupId, new List<UnityEngine.Events.UnityAction>(), new List<string>(),
                new List<string>(), new List<CheckUpRef>());

                foreach (var checkup in filtredCheckupsByCurrentSystemId)
                {
                    bool isCheckUpPerformed = DiagnosticController.RuntimeData.CheckUpsById.ContainsKey(checkup.refs.Id);
                    // A checkup is kept when its value fails `IsCorrect` or names the patient's
                    // current pose.
                    if (!checkup.checkupValues.IsCorrect() || checkup.checkupValues == patientPoseName)
                    {
                        // This equals "performed or not learning mode". Example: in learning mode,
                        // a checkup not yet in `CheckUpsById` is skipped, while outside learning
                        // mode it is kept.
                        if (!(!isCheckUpPerformed && isLearningMode))
                        {
                            _dataWindowUniversalRight.GenerateButton(checkup.checkupNames, checkup.actions);
                            filtredCheckUpValues.actions.Add(checkup.actions);
                            filtredCheckUpValues.checkupRefs.Add(checkup.refs);
                            filtredCheckUpValues.checkupNames.Add(checkup.checkupNames);
                            filtredCheckUpValues.checkupValues.Add(checkup.checkupValues);
                        }
                    }
                }

                // With nothing kept, the first system checkup whose value is null or empty is
                // registered. With one kept, that one is registered. With several,
                // `GenerateLocalPointsGroup` clears the buttons just made and builds them again
                // from the kept lists.
                if (!filtredCheckUpValues.checkupRefs.Any())
                {
                    DiagnosticController.physicalExamController.RegisterCheckUp(filtredCheckupsByCurrentSystemId.FirstOrDefault(x => string.IsNullOrEmpty(x.checkupValues)).refs);
                }
                else if (filtredCheckUpValues.checkupRefs.Count == 1)
                {
                    DiagnosticController.physicalExamController.RegisterCheckUp(filtredCheckUpValues.checkupRefs.First());
                }
                else
                {
                    GenerateLocalPointsGroup(filtredCheckUpValues);
                }
            }
            else if (filtredCheckupCount == 1)
            {
                DiagnosticController.physicalExamController.RegisterCheckUp(filtredCheckupsByCurrentSystemId.First().refs);
                // The single-match path returns before the window display steps below.
                return;
            }
            this.DiagnosticController.HideHistoryB();
            _dataWindowUniversalRight.LastSender = this;
            _dataWindowUniversalRight.SetVisibility(true, this);
            _dataWindowUniversalRight.SetVisibilityLeftButton(false);
            _dataWindowUniversalRight.SetVisibilityRightButton(false);
        }

        /// <summary>
        /// Callback for one checkup result. A checkup shown before is re-activated from the cache;
        /// a new one builds its title and description and records the answer. Trigger registration
        /// and window display happen in both cases.
        /// </summary>
        private void GenerateOrShowUIelements_rightWindow(CheckUpRef fullCheckUp, string checkUpId, string description, bool isVital, bool isNorm)
        {
            _dataWindowUniversalRight.DeactivateAllElementsInRoot();
            HideAllUIelements_rightWindow();

            if (_elementsUIByKeyRightWindow.ContainsKey(fullCheckUp))
            {
                ShowUIelementsForChosenCheckup_rightWindow(fullCheckUp);
            }
            else
            {
                GenerateUIelementsForChosenCheckup_rightWindow(fullCheckUp, checkUpId, description, isVital, isNorm);
            }

            RegisterCheckupAsAnswerIfNeeded(checkUpId);
            this.DiagnosticController.HideHistoryB();
            _dataWindowUniversalRight.SetTopPanelStatus(true);
            _dataWindowUniversalRight.LastSender = this;
            _dataWindowUniversalRight.SetVisibility(true, this);
            _dataWindowUniversalRight.SetVisibilityLeftButton(false);
            _dataWindowUniversalRight.SetVisibilityRightButton(false);
        }

        /// <summary>
        /// Adds the checkup to the cache first, so later calls take the show path. The title gets "
        /// ID: " plus the checkup id only in debug diagnostic mode.
        /// </summary>
        private void GenerateUIelementsForChosenCheckup_rightWindow(CheckUpRef fullCheckUp, string checkUpId, string description, bool isVital, bool isNorm)
        {
            _elementsUIByKeyRightWindow.Add(fullCheckUp, new List<GameObject>());

            string title = fullCheckUp.Name + (SessionData.Get<bool>(SessionData.Key.DebugDiagnostMode) ? " ID: " + fullCheckUp.Id : "");
            _elementsUIRightWindow.Add(this._dataWindowUniversalRight.GenerateTitle(title));

            _elementsUIByKeyRightWindow[fullCheckUp].Add(_elementsUIRightWindow.Last());

            // Looks for a child checkup whose id is the received `checkUpId`; a match means the
            // result is a specific sub-finding of `fullCheckUp`.
            var foundSubtreshholdCheckUp = fullCheckUp.Children.ToList()
                        .FirstOrDefault(x => x.Id == checkUpId);

            // Without a child, the result is abnormal only when `isVital` is true and `isNorm` is
            // false. With a child, it is abnormal when the child is not the norm. Example: child
            // "X" with `IsNorm` false gives abnormal, and the iPad line becomes "Name: X".
            var isCorrectNotNormal = foundSubtreshholdCheckUp == null ? isVital && !isNorm : !foundSubtreshholdCheckUp.IsNorm;

            if (isCorrectNotNormal)
            {
                var resultText = foundSubtreshholdCheckUp == null ? fullCheckUp.Name
                    : fullCheckUp.Name + ": " + foundSubtreshholdCheckUp.Name;
                if (foundSubtreshholdCheckUp != null)
                {
                    UserSelectedAnswerTextByCheckUpId[fullCheckUp.Id] = foundSubtreshholdCheckUp.Name;
                }
                GenerateOrChangeResultTextIPad(fullCheckUp.Id, resultText);
            }

            _elementsUIRightWindow.Add(_dataWindowUniversalRight.GenerateText(description));

            _elementsUIByKeyRightWindow[fullCheckUp].Add(_elementsUIRightWindow.Last());

            if (isCorrectNotNormal && foundSubtreshholdCheckUp != null)
            {
                var resultText = fullCheckUp.Name + ": " + foundSubtreshholdCheckUp.Name;
                UserSelectedAnswerTextByCheckUpId[fullCheckUp.Id] = foundSubtreshholdCheckUp.Name;
                GenerateOrChangeResultTextIPad(fullCheckUp.Id, resultText);
            }

            // Records Normal when not abnormal and Pathology otherwise. This runs only when the
            // checkup is first generated, not when it is re-shown from the cache.
            RegisterAnswer(!isCorrectNotNormal);
        }

        /// <summary>
        /// Only a checkup that the check table reports as the current required trigger is
        /// registered as invoked; any other checkup leaves the table unchanged.
        /// </summary>
        private void RegisterCheckupAsAnswerIfNeeded(string checkUpId)
        {
            if (DiagnosticController.checkTableController.IsCurrentRequiredTrigger(checkUpId))
            {
                DiagnosticController.checkTableController.RegisterTriggerInvoke(checkUpId, true);
            }
        }

        private void RegisterAnswer(bool isNorma)
        {
            PhysicalPointAnswerType answerType = isNorma ? PhysicalPointAnswerType.Normal : PhysicalPointAnswerType.Pathology;
            DiagnosticController.physicalExamController.RegisterAnswer(answerType);
        }

        /// <summary>
        /// Deactivates every cached checkup object but keeps them, so
        /// `ShowUIelementsForChosenCheckup_rightWindow` can re-enable them later.
        /// </summary>
        private void HideAllUIelements_rightWindow()
        {
            foreach (KeyValuePair<CheckUpRef, List<GameObject>> obj in _elementsUIByKeyRightWindow)
            {
                foreach (GameObject foundObj in obj.Value)
                {
                    foundObj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Re-enables only the objects stored under the given checkup key.
        /// </summary>
        private void ShowUIelementsForChosenCheckup_rightWindow(CheckUpRef fullCheckUp)
        {
            foreach (KeyValuePair<CheckUpRef, List<GameObject>> obj in _elementsUIByKeyRightWindow)
            {
                if (obj.Key == fullCheckUp)
                {
                    foreach (GameObject foundObj in obj.Value)
                    {
                        foundObj.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles every generated system button; it has no effect before the buttons exist.
        /// </summary>
        private void SetLeftWindowsElementsUiStatus(bool activationStatus)
        {
            foreach (var item in _elementsUILeft)
            {
                item.gameObject.SetActive(activationStatus);
            }
        }

        private void HideUIElements_rightWindow()
        {
            foreach (var item in _elementsUIRightWindow)
            {
                item.SetActive(false);
            }
        }

        /// <summary>
        /// UI is hidden and the marked system button cleared before awaiting the forced mode exit.
        /// The last examination is reset and the instrument unmarked only after that exit
        /// completes.
        /// </summary>
        public override async UniTask Deactivate()
        {
            SetLeftWindowsElementsUiStatus(false);
            HideUIElements_rightWindow();
            this._systemsWindow.SetVisibility(false);
            _dataWindowUniversalRight.SetTopPanelStatus(false);
            this._dataWindowUniversalRight.SetVisibility(false, this);
            this._dataWindowUniversalRight.SetVisibility(false, this);
            _dataWindowUniversalLeft.SetVisibility(false, this);

            if (_previousButton != null)
            {
                // Clearing the reference means the next press does not try to unmark a button from
                // a previous session.
                _previousButton.Unmark();
                _previousButton = null;
            }

            await DiagnosticController.physicalExamController.OnModeExit(forcedExit: true);
            DiagnosticController.ResetLastExamination();
            this.InstrumentButton.ButtonUI.SetChosenStatus(false);
        }

        private void Disable()
        {
            this.InstrumentButton.Disable(true);
        }

        /// <summary>
        /// Clears the generated-UI flag so the next Activate rebuilds the left buttons, and empties
        /// the right-window lists and cache. The iPad lines and user answer texts stay, so later
        /// results update the existing iPad entries. It finishes by disabling the instrument
        /// button.
        /// </summary>
        public void Reset()
        {
            this._isLocked = false;
            _isUIGenerated = false;
            foreach (var item in _elementsUILeft.Where(item => item != null))
            {
                MonoBehaviour.Destroy(item);
            }
            foreach (var item in _elementsUIRightWindow.Where(item => item != null))
            {
                MonoBehaviour.Destroy(item);
            }
            _elementsUILeft.Clear();
            _elementsUIRightWindow.Clear();
            _elementsUIByKeyRightWindow.Clear();
            Disable();
        }

        /// <summary>
        /// Generates the iPad section title before the first result line. An id seen before has its
        /// `TextMeshProUGUI` child text replaced; a new id gets a new text object stored in the
        /// map.
        /// </summary>
        private void GenerateOrChangeResultTextIPad(string id, string text)
        {
            if (!_isIPadTitleGenerated)
            {
                _isIPadTitleGenerated = true;
                _iIpadUniversal.GenerateTitle(TextData.Get(87), "percussion");
            }

            if (_iPadUIelementsKeyAnswerText.TryGetValue(id, out GameObject value))
            {
                value.GetComponentInChildren<TextMeshProUGUI>().text = text;
                return;
            }

            GameObject iPadUIText = _iIpadUniversal.GenerateText(text, "percussion");
            _iPadUIelementsKeyAnswerText.Add(id, iPadUIText);
        }

        /// <summary>
        /// Does nothing when already locked or when the button is already disabled. Example: a
        /// button disabled by Reset stays unlocked here, so Unlock will not enable it.
        /// </summary>
        public override void Lock()
        {
            if (_isLocked == false)
            {
                if (InstrumentButton.IsEnabled)
                {
                    this.InstrumentButton.Disable(false);
                    this._isLocked = true;
                }
            }
        }

        /// <summary>
        /// Re-enables only after a Lock that actually disabled the button, then clears the flag.
        /// </summary>
        public override void Unlock()
        {
            if (this._isLocked == true)
            {
                this.InstrumentButton.Enable();
                this._isLocked = false;
            }
        }

        /// <summary>
        /// Replaces any earlier index, then walks down from the checkup stored under the app group
        /// id.
        /// </summary>
        private void GenerateDictionaryCheckupsOfCurrentGroup(string appGroupId)
        {
            _checkupsWithGroupCategories = new Dictionary<(string, string), List<CheckUpRef>>();
            CheckUpRef mainGroup = DBRef.CheckUpsRef.CheckUpsById[appGroupId];
            RecursionCheckups(mainGroup, appGroupId);
        }

        /// <summary>
        /// The `isStarter` guard applies only to the root call: the walk stops unless the root's id
        /// equals the app group id. The recursion descends through children until it reaches a
        /// checkup that has contact point names. That checkup is added under its group key and its
        /// own children are not visited. Example: root → A (no names) → B (names, group "g") gives
        /// key ("g", root id) → [B].
        /// </summary>
        private void RecursionCheckups(CheckUpRef checkup, string appGroupId, bool isStarter = true)
        {
            if (checkup.Id != appGroupId && isStarter)
            {
                return;
            }

            if (checkup.ContactPointNames.Any())
            {
                string invokedGroupId = checkup.ContactPointGroupId.IsSome(out var id) ? id : "-";
                if (!_checkupsWithGroupCategories.ContainsKey((invokedGroupId, appGroupId)))
                {
                    _checkupsWithGroupCategories.Add((invokedGroupId, appGroupId), new List<CheckUpRef>());
                }

                _checkupsWithGroupCategories[(invokedGroupId, appGroupId)].Add(checkup);
                return;
            }

            foreach (var child in checkup.Children)
            {
                RecursionCheckups(child, appGroupId, false);
            }
        }

        /// <summary>
        /// Goes through every contact point group id known to DBRef and makes a button only for
        /// groups found in the index. In learning mode, a group whose physical exam query returns
        /// no choice options gets a disabled button.
        /// </summary>
        private void GeneratePanelButtonsIfThereIsNoSectionInScenario()
        {
            foreach (var groupId in DBRef.ContactPointGroupIds.Keys)
            {
                if (!_checkupsWithGroupCategories.ContainsKey((groupId, "6067")))
                {
                    continue;
                }
                var result = PatientController.GetPhysicalExamPointsNewUI(groupId, "6067", DBRef, DiagnosticController);
                bool isListEmpty = result.choiceOptions == null || result.choiceOptions.Count == 0;

                var button = _systemsWindow.GenerateSystemButton(groupId);
                // The handlers run in the order they were added: the examination starts, the
                // button is marked, the right window is hidden, and then `_currentSystemID` is set
                // to this group.
                button.onPress += () => ShowPhysicalPoints(groupId);
                button.onPress += () => MarkCurrentButtonAndUnmarkPrevious(button);
                button.onPress += () => _dataWindowUniversalRight.SetVisibility(false, this);
                button.onPress += () => _currentSystemID = groupId;
                // `ActivateLastSystem` matches this id against the saved selected system to find
                // the button to press.
                button.CurrentSystemID = groupId;

                if (isListEmpty && DiagnosticController.IsLearningMode)
                {
                    button.Disable();
                }

                _elementsUILeft.Add(button);
            }
        }
    }
}
