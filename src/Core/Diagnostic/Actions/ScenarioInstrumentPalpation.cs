/*
 * Runs the palpation instrument of a diagnostic scenario. The constructor walks the check-up tree
 * under group "5787" and groups every check-up that has contact points by its contact point group
 * id; Activate later turns each group into a system button in the systems window. Pressing a
 * button saves the examination state, asks the patient controller to show that group's physical
 * points and records the current system id. The physical exam controller then calls back into the
 * right-window handlers, which build or reuse elements per check-up and register answers. The
 * group "3" button also opens a checkbox flow whose marked findings are registered in bulk and
 * written to the iPad history.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Core.Books;
using Core.Common;
using Core.Books.V2;
using Core.Diagnostic.Data;
using Core.Signals;
using DiagnosticSignals = Core.Diagnostic.DiagnosticSignals;
using System.Threading;
using System.Threading.Tasks;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelInstruments;
using Core.Diagnostic.ScenarioUI.Components.PanelOnlyButtons;
using ModestTree;
using TMPro;
using ModestTree.Util;
using UnityEngine;
using UnityEngine.Events;

#endregion

namespace Core.Diagnostic.Actions
{
    /// <summary>
    /// Keeps every UI element it generates in its own lists and dictionaries, so it can show, hide
    /// or destroy them later without asking the windows again.
    /// </summary>
    public class ScenarioInstrumentPalpation : ScenarioInstrument
    {
        /// <summary>
        /// These window and patient handles are fetched once in the constructor from the diagnostic
        /// controller and reused for the life of the instrument.
        /// </summary>
        private readonly DataWindowUniversal _dataWindowUniversalLeft;
        private readonly DataWindowUniversal _dataWindowUniversalRight;
        private readonly IpadUniversal _iIpadUniversal;
        private readonly PatientController _patient;
        private readonly SystemsWindow _systemsWindow;

        public readonly InstrumentButton InstrumentButton;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Set by each system button press. Both multiple-point handlers keep only the points whose
        /// ContactPointGroupId equals this value.
        /// </summary>
        private string _currentSystemID;
        /// <summary>
        /// These two flags work as a latch. SetNonTenderAreaStatus sets them only on its first
        /// call, and RegisterSelectedCheckboxes_rightWindow reads them to decide whether the extra
        /// "11566" answer is passed.
        /// </summary>
        private bool _palpationWasInitiatedInNonTenderArea = false;
        private bool _nonTenderAreaStatusSet = false;
        /// <summary>
        /// Shared by both iPad text methods, so the palpation title is generated only once per
        /// instance.
        /// </summary>
        private bool _isIPadTitleGenerated;
        /// <summary>
        /// Records that Lock disabled the button, so Unlock only re-enables a button that Lock
        /// itself disabled.
        /// </summary>
        private bool _isLocked;
        /// <summary>
        /// Makes the first Activate build the left buttons and later calls only re-show them. Reset
        /// clears it so the buttons are rebuilt.
        /// </summary>
        private bool _isUIGenerated;
        
        /// <summary>
        /// The system button that is currently marked. It is unmarked when another system button is
        /// pressed and on Deactivate.
        /// </summary>
        private PanelButton _previousButton;

        public ScenarioInstrumentPalpation(InstrumentButton instrumentButton, DiagnosticController diagnosticController) :
            base(diagnosticController)
        {
            InstrumentButton = instrumentButton;
            _systemsWindow = DiagnosticController.GetSystemsWindow();
            
            _patient = DiagnosticController.assets.patientController;

            _dataWindowUniversalRight = DiagnosticController.GetDataWindowUniversal_Right();
            _dataWindowUniversalLeft = DiagnosticController.GetDataWindowUniversal_Left();
            _iIpadUniversal = DiagnosticController.GetIPadUniversal();
            
            // The group map must exist before Activate runs, because
            // GeneratePanelButtonsIfThereIsNoSectionInScenario skips any contact point group that
            // has no entry in it.
            GenerateDictionaryCheckupsOfCurrentGroup("5787");
            
            // The instrument button starts enabled as soon as the instrument is constructed.
            InstrumentButton.Enable();
        }

        #region Left Window(NEW_UI)

        /// <summary>
        /// Keyed by (contact point group id, app group id). RecursionCheckups fills it, using "-"
        /// as the group id when a check-up has none.
        /// </summary>
        private Dictionary<(string, string), List<CheckUpRef>> _checkupsWithGroupCategories;
        private readonly PatientController _patientController;
        private bool _isActive;
        private bool _isUIGeneratedRightWindow;
        private CheckUpRef _lastFullCheckUp;

        /// <summary>
        /// Caches the title and text elements generated for each full check-up. Whether a key is
        /// present decides between regenerating the elements and showing them again.
        /// </summary>
        private readonly Dictionary<CheckUpRef, List<GameObject>> _elementsUIByKeyRightWindow =
            new Dictionary<CheckUpRef, List<GameObject>>();

        /// <summary>
        /// System buttons in creation order. ActivateLastSystem and ActivateDigestiveSystem search
        /// this list by CurrentSystemID.
        /// </summary>
        private readonly List<PanelButton> _elementsUILeft = new List<PanelButton>();
        /// <summary>
        /// A flat list of the same right-window elements, used for bulk hiding and for destruction
        /// in Reset.
        /// </summary>
        private readonly List<GameObject> _elementsUIRightWindow = new List<GameObject>();

        /// <summary>
        /// iPad answer lines for single-point check-ups, keyed by full check-up id. A repeated
        /// answer rewrites the existing line instead of adding a new one.
        /// </summary>
        private readonly Dictionary<string, GameObject> _iPadUIelementsKeyAnswerText =
            new Dictionary<string, GameObject>();

        /// <summary>
        /// Holds the last non-normal answer title chosen for each full check-up id.
        /// </summary>
        public readonly Dictionary<string, string> UserSelectedAnswerTextByCheckUpId = new Dictionary<string, string>();
        /// <summary>
        /// Grows across registrations with the disease ids of groups whose selection fully matched.
        /// Unchecking a box removes its id.
        /// </summary>
        public readonly Dictionary<CheckUpRef, List<string>> PassedAnswersRightWindow = new Dictionary<CheckUpRef, List<string>>();
        /// <summary>
        /// The checkboxes are generated inside the right data window. This list holds their
        /// components, _elementsUILeftWindow holds their game objects, and _markedButtons tracks
        /// which ones are currently marked.
        /// </summary>
        private readonly List<CheckBoxBigButton> _checkboxesLeftWindow = new List<CheckBoxBigButton>();
        private readonly List<GameObject> _elementsUILeftWindow = new List<GameObject>();
        private readonly List<CheckBoxBigButton> _markedButtons = new List<CheckBoxBigButton>();
        
        /// <summary>
        /// Both dictionaries are rebuilt from scratch on every checkbox registration.
        /// _ipadGroupElements maps a group id to its single iPad text object.
        /// </summary>
        private Dictionary<CheckUpRef, bool> _allSelectedAnswersByGroupID = new Dictionary<CheckUpRef, bool>();
        private Dictionary<CheckUpRef, List<string>> _allSelectedAnswersInRightWindow = new Dictionary<CheckUpRef, List<string>>();
        private Dictionary<string, GameObject> _ipadGroupElements = new Dictionary<string, GameObject>();

        private void GeneratePanelButtons_leftWindow()
        {
            GeneratePanelButtonsIfThereIsNoSectionInScenario();
        }

        /// <summary>
        /// The live palpation toggle is dispatched as false only when a different button was marked
        /// before, so the first press sends nothing. For group "3", a handler added later in the
        /// same onPress chain then dispatches true.
        /// </summary>
        private void MarkCurrentButtonAndUnmarkPrevious(PanelButton button)
        {
            if(_previousButton != null)
            {
                _previousButton.Unmark();
                Supyrb.Signals.Get<DiagnosticSignals.ToggleLivepalpPalpationSignal>().Dispatch(false, "MarkCurrentButtonAndUnmarkPrevious", "/Users/devuser/dev/DMS019-CallarixAppDesktop/Assets/Core/Diagnostic/Actions/ScenarioInstrumentPalpation.cs", 78);
            }
            button.Mark();
            _previousButton = button;
        }

        /// <summary>
        /// Saves key as the last examined system under group "5787" so that ActivateLastSystem can
        /// restore it. It then clears the app group id and starts the patient examination without
        /// awaiting it.
        /// </summary>
        private void ShowPhysicalPoints(string key, bool isLivePalpConnected)
        {
            DiagnosticController.SaveExaminationLastState(
                "5787",
                key,
                InstrumentType.Palpation,
                this);
            DiagnosticController.physicalExamController.ChangeAppGroupIdValue(string.Empty);
            
            _patient.ActivateExamination("5787", key, isLivePalpConnected).Forget();
        }

        public override void Activate()
        {
            // Clears the other windows first, so only this instrument's UI stays visible.
            _systemsWindow.DeactivateAllElementsInRoot();
            _dataWindowUniversalRight.SetVisibility(false, this);
            _dataWindowUniversalLeft.SetVisibility(false, this);
            DiagnosticController.assets.ReturnItemInHands();

            DiagnosticController.UnmarkAllExaminationButtons();
            InstrumentButton.ButtonUI.SetChosenStatus(true, false);
            DiagnosticController.ResetPhysicalExamSubscribers();
            // Subscribers are reset before these two handlers are added, so callbacks from the
            // physical exam controller reach only this instrument.
            DiagnosticController.physicalExamController.OnSetCheckupInfo += GenerateOrShowUIelements_rightWindow;
            DiagnosticController.physicalExamController.OnSetChoiceCheckupInfo += GenerateOrShowUIelementsMultiple_rightWindow;
            // The first activation builds the buttons and later activations only re-show them.
            // ActivateLastSystem below presses one of them, so they must exist by then.
            if (_isUIGenerated == false)
            {
                _isUIGenerated = true;
                GeneratePanelButtons_leftWindow();
            }
            else
            {
                SetLeftWindowsElementsUiStatus(true);
            }
            _systemsWindow.SetVisibility(true);
            ActivateLastSystem();
            // Puts the patient into the sitting animation without waiting for it to finish.
            DiagnosticController.assets.patientController.ActivateAnimCommand(
                PatientAnimCommands.SittingOnChair,
                true).Forget();
        }

        /// <summary>
        /// With true, clears the marks of other instruments and presses the last system again. With
        /// false, it hides every right-window element and the top panel. In both cases it ends by
        /// dispatching the live palpation toggle with the given status.
        /// </summary>
        public void SetExaminationStatus(bool status)
        {
            _dataWindowUniversalRight.SetVisibility(false, this);
            _dataWindowUniversalLeft.SetVisibility(false, this);
            if (status)
            {
                DiagnosticController.UnmarkAllExaminationButtons();
                DiagnosticController.assets.ReturnItemInHands();
                _systemsWindow.DeactivateAllElementsInRoot();
            }

            InstrumentButton.ButtonUI.SetChosenStatus(status, false);
            SetLeftWindowsElementsUiStatus(status);
            _systemsWindow.SetVisibility(status);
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

            Supyrb.Signals.Get<DiagnosticSignals.ToggleLivepalpPalpationSignal>().Dispatch(status, "SetExaminationStatus", "/Users/devuser/dev/DMS019-CallarixAppDesktop/Assets/Core/Diagnostic/Actions/ScenarioInstrumentPalpation.cs", 161);
        }

        /// <summary>
        /// Prefers the system id saved by ShowPhysicalPoints and otherwise falls back to the first
        /// enabled button. Pressing a button runs its whole onPress chain, which includes showing
        /// points and setting _currentSystemID.
        /// </summary>
        private void ActivateLastSystem()
        {
            DiagnosticController.assets.ReturnItemInHands();

            var lastSelectedSystem = 
                DiagnosticController.GetExaminationState("5787").SelectedSystemID;
            
            if (!string.IsNullOrEmpty(lastSelectedSystem))
            {
                // If the saved id matches no button, nothing is pressed. For example, a saved "3"
                // with no "3" button leaves all buttons unpressed.
                var button = _elementsUILeft.FirstOrDefault(x => x.CurrentSystemID == lastSelectedSystem);
               
                if (button != null)
                {
                    button.Press();
                }
            }
            else if (_elementsUILeft.Any())
            {
                var button = _elementsUILeft.FirstOrDefault(x => !x.IsDisabled());

                if (button != null)
                {
                    button.Press();
                }
            }

            InstrumentButton.ButtonUI.SetChosenStatus(true, false);
        }
        
        /// <summary>
        /// Handles OnSetChoiceCheckupInfo. Item2, Item3, Item4 and Item5 are parallel lists read at
        /// the same index, and the loop runs to Item3's count, so the other lists must be at least
        /// that long.
        /// </summary>
        private void GenerateOrShowUIelementsMultiple_rightWindow((string, List<UnityAction>, List<string>, List<string>, List<CheckUpRef>) value)
        {
            var isLearningMode = DiagnosticController.IsLearningMode;
            var physicalPointsToUnlock = new List<(CheckUpRef, UnityAction, string, string)>();

            _dataWindowUniversalRight.DeactivateAllElementsInRoot();
            var patientPoseName = DiagnosticController.assets.patientController.GetPatientPoseName();

            HideAllUIelements_rightWindow();
            
            for (int i = 0; i < value.Item3.Count; i++)
            {
                if (value.Item5[i].ContactPointGroupId.Unwrap() == _currentSystemID)
                {
                    physicalPointsToUnlock.Add((value.Item5[i], value.Item2[i], value.Item3[i], value.Item4[i]));
                }
            }

            var physicalPointsCount = physicalPointsToUnlock.Count;
            // With 0 points the window is shown empty. With 1 point the point is registered at
            // once and the method returns before the window is shown. With more points they are
            // filtered further.
            switch (physicalPointsCount)
            {
                case 0:
                    break;
                case 1:
                    DiagnosticController.physicalExamController.RegisterCheckUp(physicalPointsToUnlock.First().Item1);
                    return;
                default:
                    ( string, List<UnityAction>, List<string>,List<string>, List<CheckUpRef>) valueForLocal = 
                        (
                        value.Item1, 
                        new List<UnityAction>(), 
                        new List<string>(), 
                        new List<string>(),
                        new List<CheckUpRef>()
                        );
                    
                    foreach (var pointToUnlock in physicalPointsToUnlock)
                    {
                        var isOnCurrentModesCheckUp = DiagnosticController.RuntimeData.CheckUpsById.ContainsKey(pointToUnlock.Item1.Id);

                        // Skips a point whose Item4 passes IsCorrect but differs from the
                        // patient's current pose name. In learning mode it also skips points that
                        // are absent from the runtime check-ups.
                        if (pointToUnlock.Item4.IsCorrect() && pointToUnlock.Item4 != patientPoseName) continue;
                        if (!isOnCurrentModesCheckUp && isLearningMode) continue;
                        
                        // These buttons stay visible only when no more than one point survives.
                        // With two or more, GenerateLocalPointsGroup clears them and rebuilds the
                        // list.
                        _dataWindowUniversalRight.GenerateButton(pointToUnlock.Item3, pointToUnlock.Item2);
                        
                        valueForLocal.Item2.Add(pointToUnlock.Item2);
                        valueForLocal.Item5.Add(pointToUnlock.Item1);
                        valueForLocal.Item3.Add(pointToUnlock.Item3);
                        valueForLocal.Item4.Add(pointToUnlock.Item4);
                    }
                    
                    // If every point was filtered out, it registers the first point whose Item4 is
                    // empty. Example: three points in the current system, two of them bound to
                    // another pose: one survives and is registered directly; if all three had been
                    // filtered, the fallback would be used.
                    if(!valueForLocal.Item5.Any())
                    {
                        DiagnosticController.physicalExamController.RegisterCheckUp(physicalPointsToUnlock
                            .FirstOrDefault(x => string.IsNullOrEmpty(x.Item4)).Item1);
                    }
                    else if (valueForLocal.Item5.Count == 1)
                    {
                        DiagnosticController.physicalExamController.RegisterCheckUp(valueForLocal.Item5.First());
                    }
                    else
                    {
                        GenerateLocalPointsGroup(valueForLocal);      
                    }
                    break;
            }

            // Shared tail for the 0-point and multi-point cases. It hides the history and shows
            // the right window with all side buttons off.
            DiagnosticController.HideHistoryB();
            _dataWindowUniversalRight.LastSender = this;
            _dataWindowUniversalRight.SetVisibility(true, this);
            _dataWindowUniversalRight.SetVisibilityLeftButton(false);
            _dataWindowUniversalRight.SetVisibilityRightButton(false);
            _dataWindowUniversalRight.SetVisibilityRegisterVisualExButton(false);
        }

        /// <summary>
        /// Clears the caller's buttons and regenerates one button per point, with vital sign
        /// variables formatted into each label. The caller has already filtered by
        /// _currentSystemID, so every point passes the repeated filter. Unlike the caller, the
        /// 1-point case here still shows the window afterwards.
        /// </summary>
        private void GenerateLocalPointsGroup((string, List<UnityAction>, List<string>, List<string>, List<CheckUpRef>) value)
        {
            var physicalPointsToUnlock = new List<(CheckUpRef, UnityAction, string, string)>();

            _dataWindowUniversalRight.DeactivateAllElementsInRoot();
            HideAllUIelements_rightWindow();
            
            for (int i = 0; i < value.Item3.Count; i++)
            {
                if (value.Item5[i].ContactPointGroupId.Unwrap() == _currentSystemID)
                {
                    physicalPointsToUnlock.Add((value.Item5[i], value.Item2[i], value.Item3[i], value.Item4[i]));
                }
            }
            
            var physicalPointsCount = physicalPointsToUnlock.Count;
            switch (physicalPointsCount)
            {
                case 0:
                    break;
                case 1:
                    DiagnosticController.physicalExamController.RegisterCheckUp(physicalPointsToUnlock.First().Item1);
                    break;
                default:
                    foreach (var pointToUnlock in physicalPointsToUnlock)
                    {
                        var vitalsUpdatedTitle = DiagnosticController.FormatVitalSignVariables(pointToUnlock.Item3);
                        _dataWindowUniversalRight.GenerateButton(vitalsUpdatedTitle, pointToUnlock.Item2);
                    }
                    break;
            }
            
            DiagnosticController.HideHistoryB();
            _dataWindowUniversalRight.LastSender = this;
            // The top panel is hidden here, while the single check-up handler turns it on.
            _dataWindowUniversalRight.SetTopPanelStatus(false);
            _dataWindowUniversalRight.SetVisibility(true, this);
            _dataWindowUniversalRight.SetVisibilityLeftButton(false);
            _dataWindowUniversalRight.SetVisibilityRightButton(false);
            _dataWindowUniversalRight.SetVisibilityRegisterVisualExButton(false);
        }
        
        /// <summary>
        /// Handles OnSetCheckupInfo. It first hides every cached check-up, so only the chosen one
        /// ends up visible.
        /// </summary>
        private void GenerateOrShowUIelements_rightWindow(
            CheckUpRef fullCheckUp, 
            string checkUpId, 
            string description, 
            bool isVital,
            bool isNorm)
        {
            _dataWindowUniversalRight.DeactivateAllElementsInRoot();
            HideAllUIelements_rightWindow();

            if (_elementsUIByKeyRightWindow.ContainsKey(fullCheckUp))
            {
                // On the reuse path RegisterAnswer is not called again; only generation registers
                // an answer.
                ShowUIelementsForChosenCheckup_rightWindow(fullCheckUp);
            }
            else
            {
                GenerateUIelementsForChosenCheckup_rightWindow(fullCheckUp, checkUpId, description, isVital, isNorm);
            }
            
            // Runs on both paths, so the check table is told about the trigger every time this
            // check-up is shown.
            RegisterCheckupAsAnswerIfNeeded(checkUpId);
            
            DiagnosticController.HideHistoryB();
            _dataWindowUniversalRight.SetTopPanelStatus(true);
            _dataWindowUniversalRight.LastSender = this;
            _dataWindowUniversalRight.SetVisibility(true, this);
            _dataWindowUniversalRight.SetVisibilityLeftButton(false);
            _dataWindowUniversalRight.SetVisibilityRightButton(false);
            _dataWindowUniversalRight.SetVisibilityRegisterVisualExButton(false);
        }

        private void GenerateUIelementsForChosenCheckup_rightWindow(
            CheckUpRef fullCheckUp, 
            string checkUpId, 
            string description, 
            bool isVital, 
            bool isNorm)
        {
            // The key is added first. Each element is appended to _elementsUIRightWindow and then
            // copied into the key's list with Last(), so this order must be kept.
            _elementsUIByKeyRightWindow.Add(fullCheckUp, new List<GameObject>());
            // The id suffix appears only when the session setting is on; the default is off.
            var showIds = SessionData.Get(SessionData.Key.SettingsShowCheckupsId, false);
            var fullCheckUpText = fullCheckUp.Name + (showIds ? " ID: " + fullCheckUp.Id : "");
            fullCheckUpText = VitalSignVariablesRemover.Remove(fullCheckUpText, DiagnosticController.DbRef.SourceLoader.AgePeriodList);
            _elementsUIRightWindow.Add(_dataWindowUniversalRight.GenerateTitle(
                fullCheckUpText));
            _elementsUIByKeyRightWindow[fullCheckUp].Add(_elementsUIRightWindow.Last());
                
            var chosenCheckUp = fullCheckUp.Children.ToList()
                .FirstOrDefault(x => x.Id == checkUpId);

            // If a child matches checkUpId, its IsNorm decides. Otherwise a non-vital check-up
            // counts as norm and a vital one uses isNorm. Example: no matching child, isVital true
            // and isNorm false gives "not norm".
            var isCheckupNorm = chosenCheckUp?.IsNorm ?? (!isVital || isNorm);
            // Only abnormal answers are stored and written to the iPad, as "Name: Title", or "Name
            // ID <id>: Title" when ids are shown.
            if (!isCheckupNorm)
            {
                var chosenCheckUpTitle = chosenCheckUp?.Name ?? description;
                chosenCheckUpTitle = VitalSignVariablesRemover.Remove(chosenCheckUpTitle, DiagnosticController.DbRef.SourceLoader.AgePeriodList);
                UserSelectedAnswerTextByCheckUpId[fullCheckUp.Id] = chosenCheckUpTitle;
                var chosenAnswerText = $"{fullCheckUp.Name}{(showIds ? $" ID {fullCheckUp.Id}": "")}: {chosenCheckUpTitle}";
                chosenAnswerText = VitalSignVariablesRemover.Remove(chosenAnswerText, DiagnosticController.DbRef.SourceLoader.AgePeriodList);
                GenerateOrChangeResultTextIPad(fullCheckUp.Id, chosenAnswerText);
            }

            _elementsUIRightWindow.Add(_dataWindowUniversalRight.GenerateText(description));
            _elementsUIByKeyRightWindow[fullCheckUp].Add(_elementsUIRightWindow.Last());
            
            RegisterAnswer(isCheckupNorm);
        }

        /// <summary>
        /// Maps the flag to Normal or Patalogy and hands it to the physical exam controller with
        /// generated answers enabled.
        /// </summary>
        private void RegisterAnswer(bool isNorma)
        {
            var answerType = isNorma ? PhysicalPointAnswerType.Normal : PhysicalPointAnswerType.Patalogy;
            DiagnosticController.physicalExamController.RegisterAnswer(
                answerType, 
                useGeneratedAnswers: true);
        }
        
        /// <summary>
        /// Registers the check-up as a trigger only when the check table reports it as the current
        /// required one.
        /// </summary>
        private void RegisterCheckupAsAnswerIfNeeded(string checkUpId)
        {
            if (DiagnosticController.checkTableController.IsCurrentRequiredTrigger(checkUpId))
            {
                DiagnosticController.checkTableController.RegisterTriggerInvoke(
                    checkUpId,
                    true,
                    true,
                    true);
            }
        }

        /// <summary>
        /// Entries that compare equal to null are skipped, which in Unity also covers destroyed
        /// objects.
        /// </summary>
        private void HideAllUIelements_rightWindow()
        {
            foreach (var element in _elementsUIByKeyRightWindow)
            {
                foreach (var elementUI in element.Value)
                {
                    if (elementUI != null)
                    {
                        elementUI.SetActive(false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Scans the whole cache for the key and activates only the elements stored under it.
        /// </summary>
        private void ShowUIelementsForChosenCheckup_rightWindow(CheckUpRef fullCheckUp)
        {
            foreach (var element in _elementsUIByKeyRightWindow)
            {
                if (element.Key == fullCheckUp)
                {
                    foreach (var elementUI in element.Value)
                    {
                        if (elementUI != null)
                        {
                            elementUI.SetActive(true);
                        }
                    }
                }
            }
        }
        
        private void SetLeftWindowsElementsUiStatus(bool activationStatus)
        {
            foreach (var elementUI in _elementsUILeft)
            {
                elementUI.gameObject.SetActive(activationStatus);
            }
        }
        
        private void HideUIElements_rightWindow()
        {
            foreach (var elementUI in _elementsUIRightWindow)
            {
                if (elementUI != null)
                {
                    elementUI.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Hides the UI synchronously and drops the marked button so the next Activate starts
        /// unmarked. It dispatches the toggle as false, then awaits the exam controller's mode exit
        /// before resetting the last examination.
        /// </summary>
        public override async UniTask Deactivate()
        {
            SetLeftWindowsElementsUiStatus(false);
            HideUIElements_rightWindow();
            _systemsWindow.SetVisibility(false);
            _dataWindowUniversalRight.SetVisibility(false, this);
            _dataWindowUniversalRight.SetTopPanelStatus(false);
            _dataWindowUniversalRight.SetVisibilityRegisterVisualExButton(false);

            if (_previousButton != null)
            {
                _previousButton.Unmark();
                _previousButton = null;
            }

            InstrumentButton.ButtonUI.SetChosenStatus(false, false);

            Supyrb.Signals.Get<DiagnosticSignals.ToggleLivepalpPalpationSignal>().Dispatch(false, "Deactivate", "/Users/devuser/dev/DMS019-CallarixAppDesktop/Assets/Core/Diagnostic/Actions/ScenarioInstrumentPalpation.cs", 506);
            await DiagnosticController.physicalExamController.OnModeExit();
            DiagnosticController.ResetLastExamination();
        }

        public void ActivateDigestiveSystem()
        {
            // Only the first button with CurrentSystemID "3" is pressed, because the loop breaks
            // after one press. If there is no such button, nothing happens.
            var panelButton = _elementsUILeft.Where(panelButton => panelButton.CurrentSystemID == "3").ToList();
            foreach (var button in panelButton)
            {
                button.Press();
                break;
            }
        }

        private void Disable()
        {
            InstrumentButton.Disable();
        }

        /// <summary>
        /// Destroys the generated buttons and right-window elements, clears their lists and cache,
        /// and resets the flags so the next Activate rebuilds them. It then disables the instrument
        /// button. Checkboxes, iPad entries and answer dictionaries are left as they are.
        /// </summary>
        public void Reset()
        {
            _isLocked = false;
            _isUIGenerated = false;

            foreach (var element in _elementsUILeft)
            {
                if (element != null)
                {
                    element.gameObject.SetActive(false);
                    UnityEngine.Object.Destroy(element);
                }
            }

            foreach (var element in _elementsUIRightWindow)
            {
                if (element != null)
                {
                    element.SetActive(false);
                    UnityEngine.Object.Destroy(element);
                }
            }

            _elementsUILeft.Clear();
            _elementsUIRightWindow.Clear();

            _elementsUIByKeyRightWindow.Clear();

            Disable();
        }
        
        /// <summary>
        /// Creates the palpation title on first use. It then rewrites the existing line for id if
        /// there is one, or adds a new line and remembers it by id.
        /// </summary>
        private void GenerateOrChangeResultTextIPad(string id, string text)
        {
            if (!_isIPadTitleGenerated)
            {
                _isIPadTitleGenerated = true;
                _iIpadUniversal.GenerateTitle(TextData.Get(86), 
                    "palpation");
            }

            if (_iPadUIelementsKeyAnswerText.TryGetValue(id, out var iPadUIelementTextObj))
            {
                var iPadUIelementText = iPadUIelementTextObj.GetComponentInChildren<TextMeshProUGUI>();
                iPadUIelementText.text = text;
                return;
            }

            var article = _iIpadUniversal.GenerateText(text, "palpation");
            _iPadUIelementsKeyAnswerText.Add(id, article);
        }

        /// <summary>
        /// Locks only an enabled button that is not already locked, so a button disabled by other
        /// means stays disabled after Unlock.
        /// </summary>
        public override void Lock()
        {
            if (_isLocked == false && InstrumentButton.IsEnabled)
            {
                InstrumentButton.Disable(false);
                _isLocked = true;
            }
        }

        public override void Unlock()
        {
            if (_isLocked)
            {
                InstrumentButton.Enable();
                _isLocked = false;
            }
        }

        /// <summary>
        /// Recreates the map and walks the tree from the check-up whose id is appGroupId.
        /// </summary>
        private void GenerateDictionaryCheckupsOfCurrentGroup(string appGroupId)
        {
            _checkupsWithGroupCategories = new Dictionary<(string, string), List<CheckUpRef>>();
            var fullCheckup = DBRef.CheckUpsRef.CheckUpsById[appGroupId];
            RecursionCheckups(fullCheckup, appGroupId);
        }

        /// <summary>
        /// On the starting call it returns unless the id equals appGroupId. A check-up with any
        /// contact point names is treated as a leaf and stored without visiting its children.
        /// Example: root "5787" has child A with no points, and A has child B in group "3" with
        /// points, so key ("3","5787") receives B.
        /// </summary>
        private void RecursionCheckups(CheckUpRef checkup, string appGroupId, bool isStarter = true)
        {
            if (checkup.Id != appGroupId & isStarter)
            {
                return;
            }

            if (checkup.ContactPointNames.Any())
            {
                var groupId = checkup.ContactPointGroupId.IsSome(out var id) ? id : "-";
                if (!_checkupsWithGroupCategories.ContainsKey((groupId, appGroupId)))
                {
                    _checkupsWithGroupCategories.Add((groupId, appGroupId), new List<CheckUpRef>());
                }
                _checkupsWithGroupCategories[(groupId, appGroupId)].Add(checkup);
                return;
            }

            foreach (var child in checkup.Children)
            {
                RecursionCheckups(child, appGroupId, false);
            }
        }
        
        /// <summary>
        /// Creates one system button for each database contact point group id that has an entry in
        /// the map. The onPress handlers run in the order they are added.
        /// </summary>
        private void GeneratePanelButtonsIfThereIsNoSectionInScenario()
        {
            foreach (var groupId in DBRef.ContactPointGroupIds.Keys)
            {
                if (!_checkupsWithGroupCategories.ContainsKey((groupId, "5787")))
                {
                    continue;
                }
                var physicalExamPoints = PatientController.GetPhysicalExamPointsNewUI(
                    groupId,
                    "5787",
                    DBRef,
                    DiagnosticController
                    ).allContactPoints;
                // A group with no physical exam points counts as empty. In learning mode its
                // button is disabled, so the fallback in ActivateLastSystem skips it.
                var isPhysicalExamPointsNull = physicalExamPoints == null || physicalExamPoints.Count == 0;
                var button = _systemsWindow.GenerateSystemButton(groupId);
                // Live palpation is requested only for group "3" and only while the live palpation
                // controller reports that it is connected.
                button.onPress += () => ShowPhysicalPoints(groupId
                    ,DiagnosticController.LivePalpController.IsConnected && groupId == "3");
                button.onPress += () => MarkCurrentButtonAndUnmarkPrevious(button);
                button.onPress += () => _dataWindowUniversalRight.SetVisibility(false, this);
                button.onPress += () => _currentSystemID = groupId;
                // For group "3", the checkbox exam is prepared and the toggle is dispatched as
                // true after the handler above has dispatched false.
                if (groupId == "3")
                {
                    button.onPress += () =>
                    {
                        SetAbdomenExaminationStatus(true);
                        Supyrb.Signals.Get<DiagnosticSignals.ToggleLivepalpPalpationSignal>().Dispatch(true, "GeneratePanelButtonsIfThereIsNoSectionInScenario", "/Users/devuser/dev/DMS019-CallarixAppDesktop/Assets/Core/Diagnostic/Actions/ScenarioInstrumentPalpation.cs", 676);
                    };
                }
                button.CurrentSystemID = groupId;
                // Disabled buttons are still added to the list, so they can be found by id when
                // restoring the last system.
                if (isPhysicalExamPointsNull && DiagnosticController.IsLearningMode)
                {
                    button.Disable();
                }
                _elementsUILeft.Add(button);
            }
        }

        /// <summary>
        /// Only true is passed by the code shown. With true, it prepares the window and shows the
        /// checkboxes and the right and register buttons. The register button's enabled state then
        /// follows the current marks.
        /// </summary>
        private void SetAbdomenExaminationStatus(bool status)
        {
            if (status)
            {
                PrepareRightWindowForExam();
            }

            InstrumentButton.ButtonUI.SetChosenStatus(status, false);
            _dataWindowUniversalRight.SetVisibility(status, this);
            // This hides the window, and the true branch below shows it again, so the window ends
            // up visible.
            SetRightWindowStatus(false, false, false);

            // The filter drops checkbox objects that have been destroyed.
            foreach (var item in _elementsUILeftWindow.Where(item => item))
            {
                item.SetActive(status);
            }
            
            _dataWindowUniversalRight.SetVisibilityLeftButton(!status);
            _dataWindowUniversalRight.SetVisibilityRightButton(status);
            _dataWindowUniversalRight.SetVisibilityRegisterVisualExButton(status);
            if (status)
            {
                CheckLeftRightButtonsStatus();
                _dataWindowUniversalRight.SetVisibility(true, this);
                // This assignment replaces the three OnPressRightButton handlers attached in
                // PrepareRightWindowForExam, leaving one handler that only hides the window.
                _dataWindowUniversalRight.OnPressRightButton = () =>
                {
                    _dataWindowUniversalRight.SetVisibility(false, this);
                };
                return;
            }

            HideAllUIelements_rightWindow();
        }

        /// <summary>
        /// Wires the right window for the checkbox exam: button titles, the right button's
        /// handlers, resubscription to the exam controller and the register button's action.
        /// </summary>
        private void PrepareRightWindowForExam()
        {
            DiagnosticController.UnmarkAllExaminationButtons();
            DiagnosticController.assets.ReturnItemInHands();
            
            InstrumentButton.SetChoosen(true);

            foreach (var element in _elementsUILeftWindow)
            {
                element.SetActive(true);
            }
            
            _dataWindowUniversalRight.SetTitleRightButton(TextData.Get(219));
            _dataWindowUniversalRight.SetTitleRegisterVisualExamButton(TextData.Get(391));
            _dataWindowUniversalRight.SetVisibilityLeftButton(false);
            _dataWindowUniversalRight.SetVisibilityRightButton(true);
            _dataWindowUniversalRight.SetVisibilityRegisterVisualExButton(true);
            _dataWindowUniversalRight.EnableRightButton();
            _dataWindowUniversalRight.EnableRegisterVisualExButton();

            // Clearing the handlers before adding stops repeated preparations from stacking
            // duplicate handlers.
            _dataWindowUniversalRight.OnPressRightButton = null;
            _dataWindowUniversalRight.OnPressRightButton += () =>
            {
                Debug.LogError("register right");
                RegisterSelectedCheckboxes_rightWindow();
            };
            
            _dataWindowUniversalRight.OnPressRightButton += () =>
            {
                _dataWindowUniversalRight.SetVisibility(false, this);
            };
            _dataWindowUniversalRight.OnPressRightButton += () =>
            {
                InstrumentButton.Unpress();
            };

            // Resubscribes the same handlers that Activate uses, after a reset, so no other
            // instrument's handlers remain.
            DiagnosticController.ResetPhysicalExamSubscribers();
            DiagnosticController.physicalExamController.OnSetCheckupInfo += GenerateOrShowUIelements_rightWindow;
            DiagnosticController.physicalExamController.OnSetChoiceCheckupInfo += GenerateOrShowUIelementsMultiple_rightWindow;
            DiagnosticController.physicalExamController.ChangeAppGroupIdValue(string.Empty);
            _dataWindowUniversalRight.OnPressRegisterVisualExButton = null;
            // The register button registers the marked boxes and also opens the iPad history.
            _dataWindowUniversalRight.OnPressRegisterVisualExButton +=() => RegisterSelectedCheckboxes_rightWindow(true);
        }

        private void CloseCurrentHintIfExists()
        {
            DiagnosticController.messageHintController.SkipCurrentAction();
        }

        /// <summary>
        /// With false, it only hides the window. With true, it applies the panel and button
        /// visibility and resets the scroll bar.
        /// </summary>
        private void SetRightWindowStatus(bool status, bool topPanelStatus = true, bool leftAndRightButtonsStatus = false)
        {
            if (!status)  
            {
                _dataWindowUniversalRight.SetVisibility(false, this);
                return;
            }
            
            _dataWindowUniversalRight.SetTopPanelStatus(topPanelStatus);
            _dataWindowUniversalRight.LastSender = this;
            _dataWindowUniversalRight.SetVisibilityLeftButton(leftAndRightButtonsStatus);
            _dataWindowUniversalRight.SetVisibilityRightButton(leftAndRightButtonsStatus);
            _dataWindowUniversalRight.SetVisibility(true, this);
            _dataWindowUniversalRight.SetScrollBarDefaultValue();
        }

        /// <summary>
        /// Runs at most once per instance. The flag is set before the learning-mode early return,
        /// so a skipped generation is not retried. A null list is replaced with an empty one.
        /// </summary>
        public void GenerateCheckboxes_rightWindow(
            List<CheckUpRef> allCheckupsNoPoint,
            CheckUpRef fullStatusCheckUp)
        {
            var isLearningMode = DiagnosticController.IsLearningMode;
            if (_isUIGeneratedRightWindow)
            {
                return;
            }

            _isUIGeneratedRightWindow = true;
            
            if ((fullStatusCheckUp.Children.IsNullOrEmpty() || allCheckupsNoPoint == null)
                && isLearningMode)
            {
                return;
            }
            allCheckupsNoPoint ??= new List<CheckUpRef>();
            if (isLearningMode)
            {
                GenerateCheckboxes_rightWindowLearning(fullStatusCheckUp, allCheckupsNoPoint);
            }
            else
            {
                GenerateCheckboxes_rightWindowSelfCheckExam(fullStatusCheckUp, allCheckupsNoPoint);
            }
        }

        /// <summary>
        /// Skips child "11566". A child that has children contributes those children, otherwise it
        /// contributes itself. Default no-point check-ups that are not direct children are then
        /// added, labelled by their Details. All checkboxes share one group id.
        /// </summary>
        private void GenerateCheckboxes_rightWindowLearning(CheckUpRef fullStatusCheckUp, List<CheckUpRef> allCheckupsNoPoint)
        {
            var checkBoxGroupId = _dataWindowUniversalRight.GenerateGroupId();
            
            foreach (var subCheckup in fullStatusCheckUp.Children)
            {
                if (subCheckup.Id == "11566")
                {
                    continue;
                }

                var currentModeCheckUps = subCheckup.Children;
                if (currentModeCheckUps.Any())
                {
                    foreach (var item in currentModeCheckUps)
                    {
                        GenerateCheckButton_rightWindow(fullStatusCheckUp, item.Id, item.Name, checkBoxGroupId);
                    }

                    continue;
                }

                GenerateCheckButton_rightWindow(fullStatusCheckUp, subCheckup.Id, subCheckup.Name, checkBoxGroupId);
            }

            // Only direct child ids are excluded here, so a default check-up that is a grandchild
            // can get a second checkbox.
            var statusCheckUpsNoPointIds = fullStatusCheckUp.Children.Select(s => s.Id).ToList();
            foreach (var noPointPatalogyCheckUp in
                     allCheckupsNoPoint.Where(c =>
                         c.IsDefault && !statusCheckUpsNoPointIds.Contains(c.Id))
                         .ToList())
            {
                GenerateCheckButton_rightWindow(fullStatusCheckUp, noPointPatalogyCheckUp.Id, noPointPatalogyCheckUp.Details.OrElse(string.Empty), checkBoxGroupId);
            }
        }

        /// <summary>
        /// Shows the direct children except "11566", up to three other no-point check-ups and the
        /// defaults that are not children, all in shuffled order. Example: children {A,B} and list
        /// {A,C,D,E,F,G(default)} give extras C, D, E (F stops the loop), so A, B, C, D, E and G
        /// are shuffled.
        /// </summary>
        private void GenerateCheckboxes_rightWindowSelfCheckExam(CheckUpRef fullStatusCheckUp, List<CheckUpRef> allCheckupsNoPoint)
        {
            var checkBoxGroupId = _dataWindowUniversalRight.GenerateGroupId();
            var checkUpsToShow = fullStatusCheckUp.Children.Where(x => x.Id != "11566").ToList();

            var statusCheckUpsNoPointIds = checkUpsToShow.Select(s => s.Id).ToList();
            var defaultCheckups = allCheckupsNoPoint.Where(c =>c.IsDefault && !statusCheckUpsNoPointIds.Contains(c.Id)).ToList();
            var patalogyCheckups = new List<CheckUpRef>();
            foreach (var checkUp in allCheckupsNoPoint)
            {
                if (checkUpsToShow.Any(x => x.Id == checkUp.Id) || defaultCheckups.Any(x=> x.Id == checkUp.Id) ) continue;
                if (patalogyCheckups.Count >= 3) break;
                patalogyCheckups.Add(checkUp);
            }
            
            foreach (var checkUpToShow in checkUpsToShow
                         .Concat(patalogyCheckups)
                         .Concat(defaultCheckups)
                         .Shuffle()
                         .ToList())
            {
                GenerateCheckButton_rightWindow(fullStatusCheckUp, checkUpToShow.Id, checkUpToShow.Name, checkBoxGroupId);
            }
        }
        
        /// <summary>
        /// Each checkbox stores the pair (full check-up, disease id) in Value, which the other
        /// checkbox methods cast back. It starts hidden until the exam is prepared.
        /// </summary>
        private void GenerateCheckButton_rightWindow(CheckUpRef fullCheckUp, string diseaseId, string diseaseName, int checkBoxGroupId)
        {
            var checkBox = _dataWindowUniversalRight.GenerateCheckBox(diseaseName, checkBoxGroupId);
            _elementsUILeftWindow.Add(checkBox.gameObject);
            checkBox.gameObject.name = $"CheckBoxButton: {diseaseId} | {diseaseName}";
            checkBox.Value = (fullCheckUp, diseaseId);
            checkBox.gameObject.SetActive(false);
            _checkboxesLeftWindow.Add(checkBox);
            
            // Per press, the order is: record the mark, apply norm/finding exclusivity, then
            // update the register button.
            checkBox.OnPress += () =>
            {
                SaveButtonMarkedStatus(checkBox);
                ActivateCheckPatalogyAndNormaButtons(checkBox);
                CheckLeftRightButtonsStatus();
            };
        }
        
        /// <summary>
        /// Adds the button when it is marked and not yet tracked. Otherwise it removes it, which
        /// does nothing if the button is absent.
        /// </summary>
        private void SaveButtonMarkedStatus(CheckBoxBigButton button)
        {
            if (button.IsMarked && !_markedButtons.Contains(button))
            {
                _markedButtons.Add(button);
                return;
            }

            _markedButtons.Remove(button);
        }

        private void CheckLeftRightButtonsStatus()
        {
            _dataWindowUniversalRight.SetVisibilityLeftButton(false);
                
            // The register button is enabled when any tracked button still exists.
            var canRegisterAnswer = _markedButtons.Any(x => x);

            if (canRegisterAnswer)
            {
                _dataWindowUniversalRight.EnableRegisterVisualExButton();
            }
            else
            {
                _dataWindowUniversalRight.DisableRegisterVisualExButton();
            }
        }

        /// <summary>
        /// Rebuilds the selection from the current checkbox states, updates the shared passed
        /// answers and the iPad history, and then registers one answer per selected group.
        /// </summary>
        private void RegisterSelectedCheckboxes_rightWindow(bool showIpadHistory = false)
        {
            CloseCurrentHintIfExists();

            _allSelectedAnswersInRightWindow = new Dictionary<CheckUpRef, List<string>>();
            _allSelectedAnswersByGroupID = new Dictionary<CheckUpRef, bool>();

            // The controller's shared PassedAnswers is cleared and refilled only from the boxes
            // that are marked now.
            var passedChooses = DiagnosticController.AbdPalpationController.PassedAnswers;
            passedChooses.Clear();
            foreach (var checkBoxButton in _checkboxesLeftWindow)
            {
                // Disabled checkboxes are neither added nor removed.
                if (checkBoxButton.IsDisabled)
                {
                    continue;
                }

                var (checkUpRef, diseaseId) = ((CheckUpRef, string))checkBoxButton.Value;

                if (checkBoxButton.IsMarked)
                {
                    _allSelectedAnswersInRightWindow.TryAdd(checkUpRef, new List<string>());
                    _allSelectedAnswersInRightWindow[checkUpRef].Add(diseaseId);

                    passedChooses.TryAdd(checkUpRef.Id, new List<string>());
                    passedChooses[checkUpRef.Id].Add(diseaseId);
                    
                    // When the latch is set and palpation did not begin in the tender area, the
                    // "11566" answer is added too. This runs for each marked box, but the callee
                    // skips duplicates.
                    if (_nonTenderAreaStatusSet && !_palpationWasInitiatedInNonTenderArea)
                        PassNonTenderAreaCheckUp();
                    continue;
                }

                // An unmarked box removes its id from both passed-answer stores and removes its
                // single-point iPad line.
                if (PassedAnswersRightWindow.TryGetValue(checkUpRef, out var passedChoosesByReference))
                    passedChoosesByReference.Remove(diseaseId);

                if (passedChooses.TryGetValue(checkUpRef.Id, out var passedChoosesById))
                    passedChoosesById.Remove(diseaseId);

                RemoveResultTextIPad(diseaseId);
            }
            
            GenerateOrChangeResultTextIPadForNoPointCheckUp(_allSelectedAnswersInRightWindow);

            // A group counts as matched only when its selected ids are exactly the runtime
            // check-up's child ids, or the check-up's own id when it has no children. Example:
            // children {x,y}; {x,y} gives true, {x} gives false by count, and {x,z} gives false
            // because z is missing.
            foreach (var keyValue in _allSelectedAnswersInRightWindow)
            {
                _allSelectedAnswersByGroupID.TryAdd(keyValue.Key, false);
                // A group that is not in the runtime check-ups keeps the false value it was given
                // above.
                if (!DiagnosticController.RuntimeData.CheckUpsById.TryGetValue(keyValue.Key.Id, out var checkUpFull))
                {
                    continue;
                }

                var currentModeCheckUps = 
                    checkUpFull.Children != null && checkUpFull.Children.Count > 0?
                        checkUpFull.Children.Select(x=> x.Id).ToList()
                        : new List<string>{ checkUpFull.Id };
                
                if (keyValue.Value.Count != currentModeCheckUps.Count)
                {
                    _allSelectedAnswersByGroupID[keyValue.Key] = false;
                }
                else
                {
                    var patalogyAnswer = false;
                    foreach (var key in keyValue.Value)
                    {
                        if (currentModeCheckUps.Contains(key))
                        {
                            patalogyAnswer = true;
                        }
                        else
                        {
                            patalogyAnswer = false;
                            break;
                        }
                    }
                    
                    _allSelectedAnswersByGroupID[keyValue.Key] = patalogyAnswer;
                    
                    // Only groups with matching counts reach this point, and their ids are merged
                    // without duplicates.
                    PassedAnswersRightWindow.TryAdd(keyValue.Key, new List<string>());
                    foreach (var key in keyValue.Value
                             .Where(key => !PassedAnswersRightWindow[keyValue.Key].Contains(key)))
                    {
                        PassedAnswersRightWindow[keyValue.Key].Add(key);
                    }
                }
            }

            // The disease history is updated before the answers are registered.
            DiagnosticController.AbdPalpationController.AddToDiseaseHistoryNewUI();
            foreach (var keyValue in _allSelectedAnswersByGroupID)
            {
                // A matched group registers Normal; any other group registers the enum's default
                // value.
                DiagnosticController.physicalExamController.RegisterAnswerNewUI(
                    keyValue.Value ? PhysicalPointAnswerType.Normal : default,
                    keyValue.Key.Id,
                    useGeneratedAnswers: true);
            }

            if (showIpadHistory)
            {
                DiagnosticController.GetIPadUniversal().SetVisible(true);
            }
        }

        /// <summary>
        /// Marking a specific finding unchecks the group's own checkbox, which is the one whose
        /// disease id equals the group id. Marking the group's own checkbox unchecks every other
        /// finding in that group. Unmarking changes nothing.
        /// </summary>
        private void ActivateCheckPatalogyAndNormaButtons(CheckBoxBigButton checkBox)
        {
            var (checkUpFull, checkupId) = ((CheckUpRef, string))checkBox.Value;
            if (checkBox.IsMarked)
            {
                if (checkupId != checkUpFull.Id)
                {
                    var normaCheackupCheckBox = FindNormaCheckupCheckBoxInLeftWindow(checkUpFull.Id);
                    if (normaCheackupCheckBox)
                    {
                        normaCheackupCheckBox.SetUnchecked(true);
                    }
                }
                else
                {
                    UnpressPatalogyCheckupCheckBoxButtons(checkUpFull.Id);
                }
            }
        }
        
        private void UnpressPatalogyCheckupCheckBoxButtons(string groupID)
        {
            foreach (var checkBox in _checkboxesLeftWindow)
            {
                var (checkUpFull, checkupId) = ((CheckUpRef, string))checkBox.Value;
                // Leaves alone the checkboxes of other groups and the group's own checkbox.
                if (checkUpFull.Id != groupID || checkupId == groupID) continue;
                checkBox.SetUnchecked(true);
            }
        }

        /// <summary>
        /// Returns the checkbox whose disease id equals the group id, or null when there is none.
        /// </summary>
        private CheckBoxBigButton FindNormaCheckupCheckBoxInLeftWindow(string groupID)
        {
            foreach (var checkBox in _checkboxesLeftWindow)
            {
                var (checkUpFull, checkupId) = ((CheckUpRef, string))checkBox.Value;
                if (checkUpFull.Id == groupID && checkupId == groupID)
                {
                    return checkBox;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps one iPad line per selected group and removes the lines of groups that are no
        /// longer selected.
        /// </summary>
        private void GenerateOrChangeResultTextIPadForNoPointCheckUp(Dictionary<CheckUpRef, List<string>> groupInfo)
        {
            if (!_isIPadTitleGenerated)
            {
                _isIPadTitleGenerated = true;
                _iIpadUniversal.GenerateTitle(TextData.Get(86), "palpation");
            }

            foreach (var keyValueGroupInfo in groupInfo)
            {
                TextMeshProUGUI iPadUIelementText;
                if (_ipadGroupElements.TryGetValue(keyValueGroupInfo.Key.Id, out var iPadUIelementTextObj))
                {
                    iPadUIelementText = iPadUIelementTextObj.gameObject.GetComponentInChildren<TextMeshProUGUI>();
                }
                else
                {
                    // A null placeholder is added first and then replaced by the generated text
                    // object.
                    _ipadGroupElements.Add(keyValueGroupInfo.Key.Id, null);
                    var article = _iIpadUniversal.GenerateText($"{keyValueGroupInfo.Key.Name}: ", "palpation");
                    _ipadGroupElements[keyValueGroupInfo.Key.Id] = article;
                    iPadUIelementText = article.GetComponentInChildren<TextMeshProUGUI>();
                }
                
                // A missing text component ends the whole method, which also skips the cleanup and
                // the update below.
                if (!iPadUIelementText)
                {
                    return;
                }

                iPadUIelementText.text = $"{keyValueGroupInfo.Key.Name}: ";
                
                // Lists each disease's name from the database. The group's own id contributes text
                // 308 instead of a name.
                foreach (var diseaseId in keyValueGroupInfo.Value)
                {
                    var subgroup = $"{DBRef.CheckUpsRef.CheckUpsById[diseaseId].Name}, ";
                    if (diseaseId == keyValueGroupInfo.Key.Id)
                    {
                        subgroup = TextData.Get(308);
                    }
                    iPadUIelementText.text += subgroup;
                }
                
                // Example: "Name: d1, d2, " trims to "Name: d1, d2," and then loses its last
                // comma, giving "Name: d1, d2". A group's own text 308 is not followed by a
                // separator.
                iPadUIelementText.text = iPadUIelementText.text.Trim();
                
                if (iPadUIelementText.text.Last() == ',')
                {
                    iPadUIelementText.text = iPadUIelementText.text[..^1];
                }
            }

            // Iterates over a copy so that entries can be removed during the loop.
            foreach (var ipadGroup in _ipadGroupElements.ToList())
            {
                if (!groupInfo.Any(groupInf=> groupInf.Key.Id == ipadGroup.Key))
                {
                    UnityEngine.Object.Destroy(ipadGroup.Value);
                    _ipadGroupElements.Remove(ipadGroup.Key);
                }
            }

            UpdateIpadElements();
        }

        /// <summary>
        /// Replaces the dictionary with one holding only the entries whose object still exists.
        /// </summary>
        private void UpdateIpadElements()
        {
            var ipadElementsUpdated = _ipadGroupElements
                .Where(groupElement => groupElement.Value)
                .ToDictionary(groupElement => groupElement.Key, groupElement => groupElement.Value);
            _ipadGroupElements = ipadElementsUpdated;
        }

        /// <summary>
        /// Hides, destroys and forgets the single-point iPad line for id, and does nothing if there
        /// is none.
        /// </summary>
        private void RemoveResultTextIPad(string id)
        {
            if (!_iPadUIelementsKeyAnswerText.TryGetValue(id, out var iPadUIelementText))
            {
                return;
            }

            iPadUIelementText.SetActive(false);
            UnityEngine.Object.Destroy(iPadUIelementText);
            _iPadUIelementsKeyAnswerText.Remove(id);
        }

        /// <summary>
        /// Only the first call counts. A false argument, meaning palpation started outside the
        /// tender area, passes the "11566" answer at once.
        /// </summary>
        public void SetNonTenderAreaStatus(bool tenderAreaFirstPalpationMove)
        {
            if (_nonTenderAreaStatusSet)
                return;
            
            _palpationWasInitiatedInNonTenderArea = tenderAreaFirstPalpationMove;
            _nonTenderAreaStatusSet = true;
            if (tenderAreaFirstPalpationMove) return;
            
            PassNonTenderAreaCheckUp();
        }
        
        //In "Palpiation of abdomen" checkup we should sand patient answer - Non-tender area.
        //According to scenario if we start palpitation from tender area of patient abdomen
        //so we do not input wrong answer. In other case we should send Non-tender
        private void PassNonTenderAreaCheckUp()
        {
            // Looks up group "5787" in the runtime check-ups and its child "11497". If either is
            // missing, nothing is added. Otherwise "11566" is added under that child in both the
            // local selection and the shared passed answers, without duplicates.
            var fullCheckup = DiagnosticController.RuntimeData.CheckUps
                .FirstOrDefault(x => x.Id == "5787");
            var patientIsNotExamined = fullCheckup?.Children.FirstOrDefault(x => x.Id == "11497");
            if (patientIsNotExamined != null)
                _allSelectedAnswersInRightWindow.TryAdd(patientIsNotExamined, new List<string>());
            if (patientIsNotExamined != null &&
                !_allSelectedAnswersInRightWindow[patientIsNotExamined].Contains("11566"))
            {
                _allSelectedAnswersInRightWindow[patientIsNotExamined].Add("11566");
            }

            var passedChooses = DiagnosticController.AbdPalpationController.PassedAnswers;
            if (patientIsNotExamined == null) return;
            passedChooses.TryAdd(patientIsNotExamined.Id, new List<string>());
            if (passedChooses[patientIsNotExamined.Id].Contains("11566")) return;
            passedChooses[patientIsNotExamined.Id].Add("11566");
        }
        #endregion
    }
}
