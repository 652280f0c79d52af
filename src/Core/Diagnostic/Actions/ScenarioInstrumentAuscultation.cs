/*
 * Drives the stethoscope examination. On the first activation it builds one system button for each
 * contact-point group that owns points. Pressing a button saves that group as the exam's last
 * state, starts the patient's examination for it and makes it the current system. Point clicks
 * come back from the physical-exam controller through the two events subscribed in Activate. A
 * choice of several check-ups is filtered and shown as buttons in the right window, while a single
 * listened check-up shows its title and finding, may write a line to the tablet and registers the
 * answer. Generated UI is kept and re-shown on later activations until Reset destroys it.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Assets;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelInstruments;
using Core.Diagnostic.ScenarioUI.Components.PanelOnlyButtons;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Core.Diagnostic.Actions
{
    /// <summary>
    /// Auscultation ("5849") with the stethoscope: the trainee picks a body system, listens at
    /// its points on the patient, and the finding is shown, played and written to the tablet. A
    /// connected live-palpation stethoscope sends its points through TriggerPoint.
    /// </summary>
    public class ScenarioInstrumentAuscultation : ScenarioInstrument
    {
        /// <summary>
        /// Key of the examination in the check-up book, used for the saved state, the patient call
        /// and the tablet title.
        /// </summary>
        private const string ExamId = "5849";
        private const string StethoscopeAssetId = "VA308";

        public readonly InstrumentButton InstrumentButton;
        /// <summary>
        /// Finding name of each pathological check-up, keyed by the parent check-up id. A norm
        /// finding, or a check-up without a matching child, stores nothing.
        /// </summary>
        public readonly Dictionary<string, string> UserSelectedAnswerTextByCheckUpId = new();

        private readonly AssetRegistry _assetRegistry;
        private readonly DataWindowUniversal _dataWindowUniversalLeft;
        private readonly DataWindowUniversal _dataWindowUniversalRight;
        private readonly IpadUniversal _iIpadUniversal;
        private readonly SystemsWindow _systemsWindow;
        /// <summary>
        /// System buttons in creation order; ActivateLastSystem searches them.
        /// </summary>
        private readonly List<PanelButton> _elementsUILeft = new();
        /// <summary>
        /// Every element generated in the right window, both choice buttons and result pieces; all
        /// of them are hidden before new content is shown.
        /// </summary>
        private readonly List<GameObject> _elementsUIRightWindow = new();
        /// <summary>
        /// Result elements per check-up id; a cached entry means that check-up was already
        /// evaluated and registered.
        /// </summary>
        private readonly Dictionary<string, List<GameObject>> _elementsUIByCheckUpId = new();
        /// <summary>
        /// One tablet line per check-up id, so a repeated result edits its text instead of adding a
        /// line.
        /// </summary>
        private readonly Dictionary<string, GameObject> _iPadUIelementsKeyAnswerText = new();
        /// <summary>
        /// Group ids that own at least one point, with "-" for points that have no group; only
        /// these get buttons.
        /// </summary>
        private readonly HashSet<string> _groupsWithPoints = new();
        private PanelButton _previousButton;
        /// <summary>
        /// Set by a system button press; ShowChoice_rightWindow keeps only the options of this
        /// group.
        /// </summary>
        private string _currentSystemID;
        private bool _isIPadTitleGenerated;
        private bool _isLocked;
        private bool _isUIGenerated;

        public ScenarioInstrumentAuscultation(InstrumentButton instrumentButton, DiagnosticController diagnosticController,
            AssetRegistry assetRegistry) : base(diagnosticController)
        {
            InstrumentButton = instrumentButton;
            _assetRegistry = assetRegistry;
            _systemsWindow = DiagnosticController.GetSystemsWindow();
            _dataWindowUniversalRight = DiagnosticController.GetDataWindowUniversal_Right();
            _dataWindowUniversalLeft = DiagnosticController.GetDataWindowUniversal_Left();
            _iIpadUniversal = DiagnosticController.GetIPadUniversal();

            // If the exam is missing from the book, no group is collected and
            // GenerateSystemButtons later builds no buttons.
            if (DBRef.CheckUpsRef.CheckUpsById.TryGetValue(ExamId, out var exam))
                CollectGroupsWithPoints(exam);

            InstrumentButton.Enable();
        }

        /// <summary>
        /// A check-up with contact points is a point; its group gets a system button.
        /// </summary>
        private void CollectGroupsWithPoints(CheckUpRef checkUp)
        {
            // Recursion stops at the first check-up that has contact points, so its children are
            // not searched. Example: exam → system → point in group G adds G once, even when other
            // points also use G.
            if (checkUp.ContactPointNames.Any())
            {
                _groupsWithPoints.Add(checkUp.ContactPointGroupId.IsSome(out var id) ? id : "-");
                return;
            }

            foreach (var child in checkUp.Children)
                CollectGroupsWithPoints(child);
        }

        /// <summary>
        /// The stethoscope model on the table hides while it is in the doctor's hands.
        /// </summary>
        public void SetStethoscopeObjectStatus(bool status)
        {
            // The registry may be null and the asset may be absent; in both cases nothing happens.
            var stethoscope = _assetRegistry?.GetAssetById(StethoscopeAssetId);
            if (stethoscope != null)
                stethoscope.gameObject.SetActive(status);
        }

        public override void Activate()
        {
            _dataWindowUniversalRight.SetVisibility(false, this);
            _dataWindowUniversalLeft.SetVisibility(false, this);
            _systemsWindow.DeactivateAllElementsInRoot();
            // Anything held is put back and other examinations are unmarked, so only this
            // instrument appears chosen.
            DiagnosticController.assets.ReturnItemInHands();
            DiagnosticController.UnmarkAllExaminationButtons();
            InstrumentButton.ButtonUI.SetChosenStatus(true);
            // The stethoscope is now in the doctor's hands, so the table model is hidden.
            SetStethoscopeObjectStatus(false);

            // Other instruments' subscribers are dropped first, so point clicks reach only this one.
            DiagnosticController.ResetPhysicalExamSubscribers();
            // A point with several check-ups arrives at ShowChoice_rightWindow, and a listened
            // check-up arrives at ShowCheckUp_rightWindow.
            DiagnosticController.physicalExamController.OnSetCheckupInfo += ShowCheckUp_rightWindow;
            DiagnosticController.physicalExamController.OnSetChoiceCheckupInfo += ShowChoice_rightWindow;

            // Buttons are built only once; later activations re-show the buttons that Deactivate
            // hid.
            if (!_isUIGenerated)
            {
                _isUIGenerated = true;
                GenerateSystemButtons();
            }
            else
            {
                SetLeftWindowsElementsUiStatus(true);
            }

            _systemsWindow.SetVisibility(true);
            // Pressing the button runs its whole onPress chain, which restarts the examination at
            // that system.
            ActivateLastSystem();
            Supyrb.Signals.Get<DiagnosticSignals.ToggleLivepalpAuscultationSignal>().Dispatch(true);
        }

        /// <summary>
        /// A point sent by the live-palpation stethoscope is listened to as if clicked.
        /// </summary>
        public void TriggerPoint(string point)
        {
            if (!point.IsCorrect())
                return;

            // An inactive examination is activated first, so the handlers are subscribed before
            // the click produces its result.
            if (!DiagnosticController.physicalExamController.ExaminationActive)
                Activate();

            DiagnosticController.physicalExamController.OnPointClicked(point);
        }

        /// <summary>
        /// Shows or hides the instrument without Deactivate's teardown: audio, exam-mode exit, the
        /// stethoscope model and the last examination are left untouched. True also clears other UI
        /// and presses the last system again.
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

            InstrumentButton.ButtonUI.SetChosenStatus(status);
            SetLeftWindowsElementsUiStatus(status);
            _systemsWindow.SetVisibility(status);
            Supyrb.Signals.Get<DiagnosticSignals.ToggleLivepalpAuscultationSignal>().Dispatch(status);
            if (status)
            {
                ActivateLastSystem();
                return;
            }

            HideRightWindowElements();
            _dataWindowUniversalRight.SetTopPanelStatus(false);
        }

        private void GenerateSystemButtons()
        {
            // Buttons follow the key order of ContactPointGroupIds, restricted to the groups
            // collected in the constructor.
            foreach (var groupId in DBRef.ContactPointGroupIds.Keys.Where(_groupsWithPoints.Contains))
            {
                // Only the choice options are used here, to detect a system with nothing to hear.
                var (_, choiceOptions) = Characters.Patient.PatientController.GetPhysicalExamPointsNewUI(
                    groupId, ExamId, DBRef, DiagnosticController);

                var button = _systemsWindow.GenerateSystemButton(groupId);
                // Handlers run in the order added: points are shown and the state saved, the
                // button is marked, the right window is hidden, and only then does
                // _currentSystemID change.
                button.onPress += () => ShowPhysicalPoints(groupId);
                button.onPress += () => MarkCurrentButton(button);
                button.onPress += () => _dataWindowUniversalRight.SetVisibility(false, this);
                button.onPress += () => _currentSystemID = groupId;
                button.CurrentSystemID = groupId;

                // In learning mode a system the case has nothing to hear in is shown disabled.
                if (choiceOptions.Count == 0 && DiagnosticController.IsLearningMode)
                    button.Disable();

                _elementsUILeft.Add(button);
            }
        }

        private void ActivateLastSystem()
        {
            // A saved system selects its own button, even a disabled one; with none saved, the
            // first enabled button is used. A saved id without a button, or no enabled button,
            // presses nothing.
            var lastSelectedSystem = DiagnosticController.GetExaminationState(ExamId).SelectedSystemID;
            var button = !string.IsNullOrEmpty(lastSelectedSystem)
                ? _elementsUILeft.FirstOrDefault(x => x.CurrentSystemID == lastSelectedSystem)
                : _elementsUILeft.FirstOrDefault(x => !x.IsDisabled());
            button?.Press();
        }

        private void ShowPhysicalPoints(string groupId)
        {
            // This saved group is what ActivateLastSystem reads on the next activation.
            DiagnosticController.SaveExaminationLastState(ExamId, groupId, InstrumentType.Auscultation, this);
            DiagnosticController.physicalExamController.ChangeAppGroupIdValue(string.Empty);
            DiagnosticController.assets.patientController?.ActivateExamination(ExamId, groupId).Forget();
        }

        private void MarkCurrentButton(PanelButton button)
        {
            // Only one system button stays marked at a time.
            if (_previousButton != null)
                _previousButton.Unmark();

            button.Mark();
            _previousButton = button;
        }

        /// <summary>
        /// Several check-ups at one point: those of the current system that suit the patient's
        /// pose become buttons; a single one is listened to at once.
        /// </summary>
        private void ShowChoice_rightWindow((string appGroupId, List<UnityAction> actions, List<string> checkupNames,
            List<string> checkupValues, List<CheckUpRef> checkupRefs) value)
        {
            _dataWindowUniversalRight.DeactivateAllElementsInRoot();
            HideRightWindowElements();

            var poseName = DiagnosticController.assets.patientController?.GetPatientPoseName() ?? string.Empty;
            var isLearningMode = DiagnosticController.IsLearningMode;
            // Keeps the indices whose check-up belongs to the current system (no group counts as
            // "-"), whose value fails IsCorrect or equals the pose name, and, in learning mode,
            // exists in the case's runtime data. Example: for A, B and C, where B belongs to
            // another system and C needs a different pose, only index 0 remains.
            var options = Enumerable.Range(0, value.checkupNames.Count)
                .Where(i => value.checkupRefs[i].ContactPointGroupId.OrElse("-") == _currentSystemID)
                .Where(i => !value.checkupValues[i].IsCorrect() || value.checkupValues[i] == poseName)
                .Where(i => !isLearningMode || DiagnosticController.RuntimeData.CheckUpsById.ContainsKey(value.checkupRefs[i].Id))
                .ToList();

            // A single option is registered at once without buttons. With zero options no button
            // is built, but the window still opens without its top panel.
            if (options.Count == 1)
            {
                DiagnosticController.physicalExamController.RegisterCheckUp(value.checkupRefs[options[0]]);
                return;
            }

            foreach (var i in options)
                _elementsUIRightWindow.Add(_dataWindowUniversalRight.GenerateButton(value.checkupNames[i], value.actions[i]).gameObject);

            ShowRightWindow(false);
        }

        /// <summary>
        /// One check-up listened to: its title and finding are shown (built once per check-up),
        /// a pathological finding goes to the tablet, and the answer is registered.
        /// </summary>
        private void ShowCheckUp_rightWindow(CheckUpRef fullCheckUp, string checkUpId, string description, bool isVital, bool isNorm)
        {
            _dataWindowUniversalRight.DeactivateAllElementsInRoot();
            HideRightWindowElements();

            // A repeated check-up only re-shows its elements; the tablet update and RegisterAnswer
            // run just on its first display.
            if (_elementsUIByCheckUpId.TryGetValue(fullCheckUp.Id, out var cached))
            {
                cached.ForEach(element => element.SetActive(true));
            }
            else
            {
                var elements = new List<GameObject>
                {
                    _dataWindowUniversalRight.GenerateTitle(fullCheckUp.Name +
                        (SessionData.Get<bool>(SessionData.Key.DebugDiagnostMode) ? " ID: " + fullCheckUp.Id : string.Empty)),
                    _dataWindowUniversalRight.GenerateText(description)
                };
                _elementsUIByCheckUpId.Add(fullCheckUp.Id, elements);
                _elementsUIRightWindow.AddRange(elements);

                // checkUpId names the chosen child finding. Without such a child, the flags
                // decide. Example: a child with IsNorm false gives pathology; no child with
                // isVital true and isNorm false gives pathology; no child with isVital false gives
                // norm.
                var finding = fullCheckUp.Children.FirstOrDefault(x => x.Id == checkUpId);
                var isPathology = finding == null ? isVital && !isNorm : !finding.IsNorm;
                if (isPathology)
                {
                    // Without a child finding, the tablet gets only the check-up name and no
                    // selected answer is stored.
                    if (finding != null)
                        UserSelectedAnswerTextByCheckUpId[fullCheckUp.Id] = finding.Name;

                    GenerateOrChangeResultTextIPad(fullCheckUp.Id,
                        finding == null ? fullCheckUp.Name : fullCheckUp.Name + ": " + finding.Name);
                }

                DiagnosticController.physicalExamController.RegisterAnswer(
                    isPathology ? PhysicalPointAnswerType.Pathology : PhysicalPointAnswerType.Norma);
            }

            // Runs on every display, cached ones included, whenever the check table currently
            // requires this finding.
            if (DiagnosticController.checkTableController.IsCurrentRequiredTrigger(checkUpId))
                DiagnosticController.checkTableController.RegisterTriggerInvoke(checkUpId, true);

            ShowRightWindow(true);
        }

        private void ShowRightWindow(bool topPanelStatus)
        {
            DiagnosticController.HideHistoryB();
            // The window records this instrument as its last sender, and the left and right
            // buttons are hidden.
            _dataWindowUniversalRight.LastSender = this;
            _dataWindowUniversalRight.SetTopPanelStatus(topPanelStatus);
            _dataWindowUniversalRight.SetVisibility(true, this);
            _dataWindowUniversalRight.SetVisibilityLeftButton(false);
            _dataWindowUniversalRight.SetVisibilityRightButton(false);
        }

        private void GenerateOrChangeResultTextIPad(string id, string text)
        {
            // The tablet title is made once, before the first result line, from the exam's name or
            // empty text if the exam is missing.
            if (!_isIPadTitleGenerated)
            {
                _isIPadTitleGenerated = true;
                var title = DBRef.CheckUpsRef.CheckUpsById.TryGetValue(ExamId, out var exam) ? exam.Name : string.Empty;
                _iIpadUniversal.GenerateTitle(title, "auscultation");
            }

            // One tablet line per check-up; a later result replaces its text.
            if (_iPadUIelementsKeyAnswerText.TryGetValue(id, out var line) && line != null)
            {
                line.GetComponentInChildren<TextMeshProUGUI>().text = text;
                return;
            }

            // Also replaces a stored line that has become null.
            _iPadUIelementsKeyAnswerText[id] = _iIpadUniversal.GenerateText(text, "auscultation");
        }

        private void SetLeftWindowsElementsUiStatus(bool status)
        {
            // Destroyed objects compare equal to null in Unity, so they are skipped.
            foreach (var item in _elementsUILeft.Where(item => item != null))
                item.gameObject.SetActive(status);
        }

        private void HideRightWindowElements()
        {
            foreach (var item in _elementsUIRightWindow.Where(item => item != null))
                item.SetActive(false);
        }

        /// <summary>
        /// Hides all UI and unmarks the system button, then stops audio and awaits the forced exit
        /// from exam mode. Only after that does it restore the stethoscope model, turn off live
        /// palpation, clear the last examination and unchoose the instrument button.
        /// </summary>
        public override async UniTask Deactivate()
        {
            SetLeftWindowsElementsUiStatus(false);
            HideRightWindowElements();
            _systemsWindow.SetVisibility(false);
            _dataWindowUniversalRight.SetTopPanelStatus(false);
            _dataWindowUniversalRight.SetVisibility(false, this);
            _dataWindowUniversalLeft.SetVisibility(false, this);
            if (_previousButton != null)
            {
                _previousButton.Unmark();
                _previousButton = null;
            }

            DiagnosticController.physicalExamController.StopAudio();
            await DiagnosticController.physicalExamController.OnModeExit(forcedExit: true);
            SetStethoscopeObjectStatus(true);
            Supyrb.Signals.Get<DiagnosticSignals.ToggleLivepalpAuscultationSignal>().Dispatch(false);
            DiagnosticController.ResetLastExamination();
            InstrumentButton.ButtonUI.SetChosenStatus(false);
        }

        /// <summary>
        /// Destroys the generated system buttons and right-window elements and clears their lists
        /// and the per-check-up cache, so the next Activate builds the buttons again. The lock flag
        /// is dropped, so Unlock does nothing until Lock runs again.
        /// </summary>
        public void Reset()
        {
            _isLocked = false;
            _isUIGenerated = false;
            foreach (var item in _elementsUILeft.Where(item => item != null))
                Object.Destroy(item.gameObject);
            foreach (var item in _elementsUIRightWindow.Where(item => item != null))
                Object.Destroy(item);

            _elementsUILeft.Clear();
            _elementsUIRightWindow.Clear();
            _elementsUIByCheckUpId.Clear();
            InstrumentButton.Disable(true);
        }

        public override void Lock()
        {
            // Only an enabled button is locked, so Unlock re-enables only what Lock disabled.
            if (_isLocked || !InstrumentButton.IsEnabled)
                return;

            InstrumentButton.Disable(false);
            _isLocked = true;
        }

        /// <summary>
        /// Only undoes a Lock made by this instrument.
        /// </summary>
        public override void Unlock()
        {
            if (!_isLocked)
                return;

            InstrumentButton.Enable();
            _isLocked = false;
        }
    }
}
