/*
 * Runs one diagnostic case from launch to finish. Launch downloads the runtime data and media,
 * creates the patient (and the parent, for cases that have one) and calls Init, which builds the
 * ScenarioModel that ChangeStep and SwitchTrigger then move through section by section and action
 * by action. Events from the live-palpation controller and the instrument views feed into that
 * model, and hints are spoken through the assistant. Finish registers unsaved answers, builds the
 * report, tears down every sub-controller and returns to the main menu. CurrentScenarioModel,
 * RuntimeData, SelectorData, _cts, isUnloading and IsLaunched are shared by these paths, and only
 * a successful Launch fills them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Core.AppConfig;
using Core.ArtificialIntelligence;
using Core.Blackout;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.CorrectnessIndicator;
using Core.Debriefing;
using Core.Diagnostic.Actions;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.Data.CheckTable;
using Core.Diagnostic.InteractableAssets;
using Core.Diagnostic.Report;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.PanelInstruments;
using Core.Diagnostic.ScenarioUI.Components.PanelMessageHint;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using Core.Diagnostic.ScenarioUI.Components.View;
using Core.Livepalp;
using Core.Miscellaneous;
using Core.Olympiad;
using Core.PF.TitleData;
using Core.PlayerManager;
using Core.Prefetch;
using Core.ReportViewer;
using Core.ScenarioSelector;
using Core.Selector;
using Core.Signals;
using Core.Skin;
using Core.SpeechKit;
using Core.SpeechRecognition;
using Core.Statistics;
using Core.UI;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Zenject;
using TextData = Core.Books.TextData;

namespace Core.Diagnostic
{
    using Signals = Supyrb.Signals;

    /// <summary>
    /// Awake reads each of these components with GetComponent and uses them unchecked, so the
    /// attributes make sure they exist. LabSelectorController is not listed because Awake
    /// constructs it directly.
    /// </summary>
    [RequireComponent(typeof(CheckTableController))]
    [RequireComponent(typeof(DiagnosisSelectorController))]
    [RequireComponent(typeof(TreatmentSelectorController))]
    [RequireComponent(typeof(InstrumentalResultsController))]
    [RequireComponent(typeof(InstrumentalSelectorController))]
    [RequireComponent(typeof(ComplaintSelectorController))]
    [RequireComponent(typeof(AnamnesisDiseaseSelectorController))]
    [RequireComponent(typeof(AnamnesisLifeSelectorController))]
    [RequireComponent(typeof(PhysicalExamController))]
    [RequireComponent(typeof(VisualExamController))]
    [RequireComponent(typeof(ScenarioUIView))]
    public class DiagnosticController : ScenarioControllerBase, IOlympiadScenarioController, IPrefetchableCaseController
    {
        /// <summary>
        /// Init sets this to true as its last step, and Clean sets it back to false. IsRunning
        /// returns it, so the live-palpation handlers ignore events outside a running case.
        /// </summary>
        [HideInInspector] public bool IsLaunched;
        /// <summary>
        /// Init invokes this once per launch with the language-package result, the parent-case flag
        /// and the olympiad flag.
        /// </summary>
        public Action<DiagnosticInitPayload> OnScenarioInit;
        /// <summary>
        /// A new instance is created in Init for each launch. It stays null until the first launch,
        /// and AnnounceHint calls it without a null check.
        /// </summary>
        public ScenarioHintController ScenarioHintsController;
        /// <summary>
        /// When this is set, CloseAction passes the debriefing flag to it and skips both the
        /// confirmation warning and Finish.
        /// </summary>
        public Action<bool> CustomClose;
        /// <summary>
        /// This is true only during the one-second wait inside the palpation prompt's Ask function.
        /// </summary>
        bool _isAsking;
        /// <summary>
        /// Set when the learner declines the palpation prompt. It is cleared on each launch that
        /// uses the mannequin.
        /// </summary>
        bool _declinedPalpation;

        #region Consts

        /// <summary>
        /// These colours are shared across the UI. Only VisitedColor is passed through
        /// ColorManager.GetNewColor.
        /// </summary>
        public static readonly Color SelectedColor = new Color(1f, 1f, 1f, 1f);
        public static readonly Color VisitedColor = ColorManager.GetNewColor(new Color(0.8f, 0.5137f, 0.8862f, 1));
        public static readonly Color DisabledColor = new Color(0.7333f, 0.7333f, 0.7333f, 1f);

        /// <summary>
        /// These four checkup ids are the keys of _allExaminations and the cases of both
        /// examination switches. CheckExamsInStatus also looks them up in RuntimeData.CheckUpsById.
        /// </summary>
        const string PalpationCheckupId = "5787";
        const string AuscultationCheckupId = "5849";
        const string PercussionCheckupId = "6067";
        const string VisualInspectionCheckupId = "5831";

        #endregion

        #region variables

        /// <summary>
        /// SetupExaminations builds this at each launch and it is null before that.
        /// SaveExaminationLastState therefore needs a launch to have run first.
        /// </summary>
        Dictionary<string, Examination> _allExaminations;
        /// <summary>
        /// Pause flips this flag, and DisablePause only clears it.
        /// </summary>
        bool _isPauseOn;
        /// <summary>
        /// SaveExaminationLastState sets this. ResetLastExamination and SetupExaminations clear it.
        /// It is the only place the instrument instance is kept.
        /// </summary>
        Examination _lastOpenedExamination;
        /// <summary>
        /// GetWallHint creates this on first use, and Clean drops the reference.
        /// </summary>
        WallHint _wallHint;
        /// <summary>
        /// Holds the ids of eFAST points already pressed in this case, so that a repeated point
        /// event is ignored.
        /// </summary>
        readonly List<string> _visitedEFastPoints = new();

        /// <summary>
        /// The signal objects are kept so OnDestroy can remove the same listeners that Awake added.
        /// </summary>
        DiagnosticSignals.ToggleLivepalpPalpationSignal _toggleLivepalpPalpationSignal;
        DiagnosticSignals.ToggleLivepalpAuscultationSignal _toggleLivepalpAuscultationSignal;

        /// <summary>
        /// Awake constructs this with this controller and DbRef. DisposeAllControllers cleans it
        /// and ForceEndIncompleteSections flushes it.
        /// </summary>
        public AbdPalpationController AbdPalpationController { get; private set; }

        /// <summary>
        /// Set just after the launch blackout hides, right before the timer starts.
        /// </summary>
        public DateTime StartTime;
        /// <summary>
        /// Both finish paths invoke this after the scenario canvas is hidden and before the report
        /// is generated.
        /// </summary>
        public Action OnStartFinishScenario;
        /// <summary>
        /// LaunchInternal sets SelectorData. FromRaw fills RuntimeData directly through its out
        /// parameter. Unload nulls both, so code that formats or inspects the case must handle
        /// null.
        /// </summary>
        public ScenarioSelectorData SelectorData;
        public ScenarioRuntimeData RuntimeData;

		/// <summary>
		/// A fresh instance is created through the DI container on each launch, and Unload destroys
		/// it.
		/// </summary>
		[SerializeField] private ContactPointManager contactPointManagerPrefab;

		/// <summary>
		/// This one controller is assigned to both the patient animator and the parent animator.
		/// </summary>
		[SerializeField] private RuntimeAnimatorController characterAnimatorController;

        /// <summary>
        /// Zenject fills these fields. Awake passes several of them to the report generator and
        /// subscribes to _livePalpController, so they must be set before Awake runs.
        /// </summary>
        [Inject] ISpeechRecognizerProvider _speechRecognizerProvider;
        [Inject] LargeLanguageModelProvider _largeLanguageModelProvider;

        [Inject] IStatisticsDataCollector _statisticsDataCollector;
        /// <summary>
        /// Built in Awake. FinishDefault uses Algo or Primary, and FinishOlympiad always uses
        /// Primary.
        /// </summary>
        DiagnosticReportGenerator _reportGenerator;
        [Inject] ReportController _reportController;
        [Inject] IBlackout _blackout;
        [Inject] Language _language;
        [Inject] public DbRef DbRef;
        [Inject] DiContainer _container;
        [Inject] ICorrectnessIndicator _correctnessIndicator;
        [Inject] IS3ConfigProvider _s3ConfigProvider;
        [Inject] Speaker _speaker;
        [Inject] IApiAccessProvider _apiAccessProvider;
        [Inject] IUserNameProvider _userNameProvider;
        [Inject] AppConfig.AppConfig _appConfig;
        [Inject] IPlayerManager _playerManager;
        [Inject] IScenarioControllerAggregator _scenarioControllerAggregator;
        [Inject] CasePrefetcher _casePrefetcher;
        [Inject] DebriefingController _debriefingController;
        [Inject] Api.Files.Download.ISingleTextFileLoader _singleTextFileLoader;
        [Inject] readonly IDiagnosticMediaPreloader _diagnosticMediaPreloader;
        [Inject] public readonly IMediaWarmupService MediaWarmupService;
        [Inject] LivePalpController _livePalpController;
        [Inject] IMediaLoader _mediaLoader;

        /// <summary>
        /// The patient model comes from LoadSceneAndModel. The parent model is loaded only for
        /// parent cases when offline mode is off.
        /// </summary>
        GameObject _model;
        GameObject _parentModel;
        /// <summary>
        /// Contact point manager instance for the current case. LaunchInternal creates it and
        /// Unload destroys it.
        /// </summary>
        [HideInInspector] public ContactPointManager contactPointManager;
        /// <summary>
        /// Fetched in Awake. Each launch initialises it with the model, the hide flag, the point
        /// offset and the contact points.
        /// </summary>
        PointDetector _pointDetector;
        /// <summary>
        /// Holds the patient, parent, assistant and bed controllers for the case. It is fetched in
        /// Awake and reset in DisposeAllControllers.
        /// </summary>
        [HideInInspector] public DiagnosticAssetControllerBase assets;

		[SerializeField] public MessageHintControllerDiagnostic messageHintController;
        [SerializeField] public ScrollHintController scrollHintController;
        [SerializeField] public ScenarioUI.Components.ExtendedTreatmentsWindow.ExtendedTreatmentWindow extendedTreatmentWindow;
        [SerializeField] public ScenarioUI.Components.ExtendedDiseaseWindow.ExtendedDiseaseWindow ExtendedDiseaseWindow;

        /// <summary>
        /// Each of these is cached in Awake. They are cleaned in DisposeAllControllers, and the
        /// selectors are flushed in ForceEndIncompleteSections.
        /// </summary>
        [HideInInspector] public CheckTableController checkTableController;
        [HideInInspector] public DiagnosisSelectorController diagnosisSelectorController;
        [HideInInspector] public TreatmentSelectorController treatmentSelectorController;
        [HideInInspector] public LabSelectorController labSelectorController;
        [HideInInspector] public InstrumentalResultsController instrumentalResultsController;
        [HideInInspector] public InstrumentalSelectorController instrumentalSelectorController;
        [HideInInspector] public ComplaintSelectorController complaintSelectorController;
        [HideInInspector] public AnamnesisDiseaseSelectorController anamnesisDiseaseSelectorController;
        [HideInInspector] public AnamnesisLifeSelectorController anamnesisLifeSelectorController;
        [HideInInspector] public PhysicalExamController physicalExamController;
        [HideInInspector] public VisualExamController visualExamController;

        /// <summary>
        /// ResetCTS cancels and replaces this source. During a launch, the loading screen's cancel
        /// button is bound to it, and the language-package prompt and the loaders use its token.
        /// </summary>
        CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Init creates this and Unload clears it. PlayHint and ChangeStep return early while it is
        /// null.
        /// </summary>
        public ScenarioModel CurrentScenarioModel { get; private set; }

        /// <summary>
        /// FinishInternal raises this for the duration of a finish. PlayHint also stops early while
        /// it is set.
        /// </summary>
        [HideInInspector] public bool isUnloading;

        public bool IsLearningMode => mode == CaseMode.Learning;

        public bool IsSelfcheckMode => mode == CaseMode.Check;

        public bool IsExamMode => mode == CaseMode.Exam;

        /// <summary>
        /// Returns false when no case is selected, because the null-conditional access yields null
        /// and the pattern match fails.
        /// </summary>
        public bool IsDialogOnlyMode
            => SelectorData?.Tags.Contains("dialog_diagnostic") is true;

        /// <summary>
        /// Set at the start of LaunchInternal and read by every mode property above.
        /// </summary>
        [HideInInspector] public CaseMode mode;

        #endregion
        
        /// <summary>
        /// Wires the controller once per lifetime: it builds the report generator, registers with
        /// the aggregator and the prefetcher, caches the sibling components, creates the
        /// abdominal-palpation and lab controllers, hands itself to child instruments, binds the
        /// step and pause buttons, and subscribes to signals and live-palpation events.
        /// </summary>
        protected void Awake()
        {
            _reportGenerator = new DiagnosticReportGenerator(DbRef, _debriefingController, _statisticsDataCollector,
                _reportController, _largeLanguageModelProvider);
            messageHintController.SetController(this);
            // Registering here makes the controller known to the aggregator and to the case
            // prefetcher before any case starts.
            _scenarioControllerAggregator.AddScenarioController(this);
            _casePrefetcher.AddController(this);
            assets = GetComponent<DiagnosticAssetControllerBase>();
            _pointDetector = GetComponent<PointDetector>();
            View = GetComponent<ScenarioUIView>();

            checkTableController = GetComponent<CheckTableController>();
            diagnosisSelectorController = GetComponent<DiagnosisSelectorController>();
            treatmentSelectorController = GetComponent<TreatmentSelectorController>();
            instrumentalResultsController = GetComponent<InstrumentalResultsController>();
            instrumentalSelectorController = GetComponent<InstrumentalSelectorController>();
            complaintSelectorController = GetComponent<ComplaintSelectorController>();
            anamnesisDiseaseSelectorController = GetComponent<AnamnesisDiseaseSelectorController>();
            anamnesisLifeSelectorController = GetComponent<AnamnesisLifeSelectorController>();
            physicalExamController = GetComponent<PhysicalExamController>();
            visualExamController = GetComponent<VisualExamController>();

            // Abdominal palpation
            AbdPalpationController = new AbdPalpationController(this, DbRef);
            labSelectorController = new LabSelectorController(this);
            // Passing true includes inactive children, so instruments hidden at start-up also get
            // their controller reference.
            foreach (var instrumentBase in GetComponentsInChildren<ControllerDependent>(true))
            {
                instrumentBase.Init(this);
            }

            // The Prev and Next buttons step backward and forward through the same ChangeStep
            // logic that hints and triggers use.
            View.btn_Prev.OnPress = () =>
            {
                ChangeStep(false);
            };
            View.btn_Next.OnPress = () =>
            {
                ChangeStep(true);
            };
            View.btn_Pause.OnPress = Pause;
            View.systemsWindow.Init(this);

            // The signals are fetched by out parameter and subscribed with null-conditional calls,
            // so a missing signal leaves that toggle unbound without throwing.
            Signals.Get(out _toggleLivepalpPalpationSignal);
            _toggleLivepalpPalpationSignal?.AddListener(StartPalpation);
            Signals.Get(out _toggleLivepalpAuscultationSignal);
            _toggleLivepalpAuscultationSignal?.AddListener(StartAuscultation);
            // The same four handlers are removed in OnDestroy. That keeps the live-palpation
            // controller, which outlives one case, from calling into a destroyed controller.
            _livePalpController.OnPalpationPerformed += OnPalpationPerformed;
            _livePalpController.OnFirstPalpationMovement += OnFirstPalpationMovement;
            _livePalpController.OnStethoPoint += OnLivePalpStethoPoint;
            _livePalpController.OnEFastPoint += OnLivePalpEFastPoint;
        }

        void OnDestroy()
        {
            _toggleLivepalpPalpationSignal?.RemoveListener(StartPalpation);
            _toggleLivepalpAuscultationSignal?.RemoveListener(StartAuscultation);
            _livePalpController.OnPalpationPerformed -= OnPalpationPerformed;
            _livePalpController.OnFirstPalpationMovement -= OnFirstPalpationMovement;
            _livePalpController.OnStethoPoint -= OnLivePalpStethoPoint;
            _livePalpController.OnEFastPoint -= OnLivePalpEFastPoint;
        }

        /// <summary>
        /// Awaits deactivation of the last opened instrument if there is one, then always clears
        /// the record and unmarks all four buttons, even when nothing was open.
        /// </summary>
        public async UniTask DeactivateLastOpenedExamination()
        {
            if (_lastOpenedExamination?.ScenarioInstrumentInstance != null)
            {
                await _lastOpenedExamination.ScenarioInstrumentInstance.Deactivate();
            }

            ResetLastExamination();
        }

        /// <summary>
        /// Clears the record of the last opened examination and unmarks all four instrument
        /// buttons. DeactivateLastOpenedExamination and Clean both go through here.
        /// </summary>
        public void ResetLastExamination()
        {
            _lastOpenedExamination = null;
            UnmarkAllExaminationButtons();
        }

        /// <summary>
        /// Records the examination the learner just opened so it can be restored later. The
        /// selected system and instrument type are also written into that examination's entry,
        /// where GetExaminationState can read them.
        /// </summary>
        public void SaveExaminationLastState(
            string examinationID,
            string selectedSystemID,
            InstrumentType instrumentType,
            ScenarioInstrument instrumentInstance)
        {
            // Unknown examination ids are ignored, so only the four ids set up in
            // SetupExaminations are ever recorded.
            if (!_allExaminations.ContainsKey(examinationID))
                return;

            // A new Examination is built on each call. Only this copy holds the instrument
            // instance, while the dictionary entry keeps just the system id and instrument type.
            _lastOpenedExamination =
                new Examination(examinationID, selectedSystemID, instrumentType, instrumentInstance);
            _allExaminations[examinationID].SelectedSystemID = selectedSystemID;
            _allExaminations[examinationID].CurrentInstrumentType = instrumentType;
        }

        /// <summary>
        /// Returns null for any id that is not one of the four configured checkups.
        /// </summary>
        public Examination GetExaminationState(string examinationID)
        {
            return _allExaminations.GetValueOrDefault(examinationID);
        }

        public Examination GetLastOpenedExamination()
            => _lastOpenedExamination;

        /// <summary>
        /// Clears the chosen state on the palpation, auscultation, percussion and visual-inspection
        /// buttons.
        /// </summary>
        public void UnmarkAllExaminationButtons()
        {
            View.InstrumentPalpation.InstrumentButton.SetChoosen(false);
            View.InstrumentAuscultation.InstrumentButton.SetChoosen(false);
            View.InstrumentPercussion.InstrumentButton.SetChoosen(false);
            View.InstrumentVisualInspection.InstrumentButton.SetChoosen(false);
        }

        /// <summary>
        /// Restores the highlight for the last opened examination. It clears all four buttons, then
        /// sets the status of the matching instrument and stores its button as
        /// ButtonUI2022.PreviousButton. An unrecognised id leaves all four buttons cleared.
        /// </summary>
        public void ActivateLastExaminationState()
        {
            if (_lastOpenedExamination == null)
                return;

            UnmarkAllExaminationButtons();

            switch (_lastOpenedExamination.ID)
            {
                case PalpationCheckupId:
                    View.InstrumentPalpation.SetExaminationStatus(true);
                    ButtonUI2022.PreviousButton = View.InstrumentPalpation.InstrumentButton.ButtonUI;
                    break;
                case AuscultationCheckupId:
                    View.InstrumentAuscultation.SetExaminationStatus(true);
                    ButtonUI2022.PreviousButton = View.InstrumentAuscultation.InstrumentButton.ButtonUI;
                    break;
                case PercussionCheckupId:
                    View.InstrumentPercussion.SetExaminationStatus(true);
                    ButtonUI2022.PreviousButton = View.InstrumentPercussion.InstrumentButton.ButtonUI;
                    break;
                case VisualInspectionCheckupId:
                    View.InstrumentVisualInspection.SetExaminationStatus(true);
                    ButtonUI2022.PreviousButton = View.InstrumentVisualInspection.InstrumentButton.ButtonUI;
                    break;
            }
        }

        /// <summary>
        /// Unlike ActivateLastExaminationState, this changes only the last examination's button and
        /// leaves the other three as they are.
        /// </summary>
        public void SetMarkStatusLastExamButton(bool choosenStatus)
        {
            if (_lastOpenedExamination == null)
                return;

            switch (_lastOpenedExamination.ID)
            {
                case PalpationCheckupId:
                    View.InstrumentPalpation.InstrumentButton.ButtonUI.SetChosenStatus(choosenStatus, true);
                    break;
                case AuscultationCheckupId:
                    View.InstrumentAuscultation.InstrumentButton.ButtonUI.SetChosenStatus(choosenStatus, true);
                    break;
                case PercussionCheckupId:
                    View.InstrumentPercussion.InstrumentButton.ButtonUI.SetChosenStatus(choosenStatus, true);
                    break;
                case VisualInspectionCheckupId:
                    View.InstrumentVisualInspection.InstrumentButton.ButtonUI.SetChosenStatus(choosenStatus, true);
                    break;
            }
        }

        /// <summary>
        /// Handles the palpation toggle signal. Learning mode maps to Learning, self-check to
        /// Selfcheck, and every other mode, including Exam, to Exam.
        /// </summary>
        private void StartPalpation(bool value)
        {
            if (value)
            {
                _livePalpController.SetMode(IsLearningMode
                    ? LivePalpController.Mode.Learning
                    : IsSelfcheckMode
                        ? LivePalpController.Mode.Selfcheck
                        : LivePalpController.Mode.Exam);
                // Anchors palpation to the child named CC_Base_Spine01, searched recursively in
                // the patient model, at a fixed offset and rotation. It needs _model to be loaded.
                _livePalpController.StartPalpation(_model.transform.FindChildRecursive("CC_Base_Spine01"),
                    new Vector3(0, -0.0257f, 0.2f), new Vector3(180, 0, 180));
            }
            else
            {
                _livePalpController.StopPalpation();
            }
        }

        /// <summary>
        /// Raised by the live-palpation controller. Outside a running case the event is ignored.
        /// </summary>
        private void OnPalpationPerformed()
        {
            if (!IsRunning()) return;
            // The palpation prompt appears only while palpation has not started, no prompt is
            // already pending, and the learner has not declined once this case; declining
            // suppresses it until the next mannequin case launch.
            if (!_livePalpController.PalpationStarted && !_isAsking && !_declinedPalpation)
            {
                // Local function run when the learner accepts the prompt. It activates the
                // palpation instrument at once and the digestive system one second later.
                async UniTask Ask()
                {
                    View.InstrumentPalpation.Activate();
                    _isAsking = true;
                    // _isAsking stays set for the one-second delay so repeated palpation events
                    // during it do not open another prompt.
                    await UniTask.Delay(TimeSpan.FromSeconds(1));
                    _isAsking = false;
                    View.InstrumentPalpation.ActivateDigestiveSystem();
                }

                // The warning offers two buttons: the first starts Ask without awaiting it, and
                // the second only sets the declined flag.
                Signals.Get<ShowWarningSignal>()
                    .Dispatch(new Warning2Config(new WarningTextConfig(TextData.Get(777)),
                        new WarningButtonConfig(() =>
                        {
                            Ask().Forget();
                        }),
                        new WarningButtonConfig(() => _declinedPalpation = true)));
            }
        }

        /// <summary>
        /// Passes the tender-area flag from the first palpation movement to the palpation
        /// instrument view.
        /// </summary>
        private void OnFirstPalpationMovement(bool tenderAreaFirstPalpationMove)
        {
            if (!IsRunning()) return;
            View.InstrumentPalpation.SetNonTenderAreaStatus(tenderAreaFirstPalpationMove);
        }
        
        /// <summary>
        /// Unlike the palpation toggle, this applies no running-case check and sets no mode.
        /// </summary>
        private void StartAuscultation(bool value)
        {
            if (value)
                _livePalpController.StartAuscultation();
            else
                _livePalpController.StopAuscultation();
        }

        /// <summary>
        /// A stethoscope point that arrives before auscultation has started only activates the
        /// auscultation instrument. After that, each point is passed to TriggerPoint.
        /// </summary>
        private void OnLivePalpStethoPoint(string point)
        {
            if (!IsRunning()) return;
            if (!_livePalpController.AuscultationStarted)
                View.InstrumentAuscultation.Activate();
            else
                View.InstrumentAuscultation.TriggerPoint(point);
        }
        
        /// <summary>
        /// Each eFAST point is handled once per case; the visited list is cleared in FinishDefault.
        /// </summary>
        private void OnLivePalpEFastPoint(string point)
        {
            // The event is ignored when the point is empty, when the instrumental-research report
            // is already shown, or when the point was already handled in this case.
            if (string.IsNullOrEmpty(point) || View.Step6InstrumentalResearch.ReportIsVisible ||
                _visitedEFastPoints.Contains(point)) return;

            // Opens the instrumental-research step first so its checkboxes exist before the
            // matching point is pressed.
            var step6Switch =
                View.ScenarioStepButtons.FirstOrDefault(x =>
                    x._scenarioStep == ScenarioStep.InstrumentalResearch);
            if (step6Switch)
                step6Switch.Button.Press();

            foreach (var element in View.Step6InstrumentalResearch.ElementsUICheckBoxes)
            {
                // Only checkbox values that are a pair of two CheckUpRef items are considered; the
                // first item's id is compared with the point.
                if (element.Value is not ITuple { Length: 2 } tuple) continue;
                if (tuple[0] is not CheckUpRef idPoint || tuple[1] is not CheckUpRef) continue;
                if (idPoint.Id == point)
                {
                    // Only the first matching checkbox is pressed and the point is recorded. When
                    // no checkbox matches, the point is not recorded and can be tried again.
                    element.Pressed();
                    _visitedEFastPoints.Add(point);
                    break;
                }
            }

            // Runs even when no checkbox matched, so events already selected on the step still
            // execute.
            View.Step6InstrumentalResearch.ExecuteSelectedEvents();
        }

        /// <summary>
        /// Rebuilds the four examination entries, keyed by checkup id, and forgets the last opened
        /// examination from any earlier run.
        /// </summary>
        void SetupExaminations()
        {
            _lastOpenedExamination = null;
            _allExaminations?.Clear();
            _allExaminations = new Dictionary<string, Examination>();
            var visualInspectionExamination = new Examination(VisualInspectionCheckupId, InstrumentType.VisualInspection);
            var palpationExamination = new Examination(PalpationCheckupId, InstrumentType.Palpation);
            var percussionExamination = new Examination(PercussionCheckupId, InstrumentType.Percussion);
            var auscultationExamination = new Examination(AuscultationCheckupId, InstrumentType.Auscultation);

            _allExaminations.Add(VisualInspectionCheckupId, visualInspectionExamination);
            _allExaminations.Add(PalpationCheckupId, palpationExamination);
            _allExaminations.Add(PercussionCheckupId, percussionExamination);
            _allExaminations.Add(AuscultationCheckupId, auscultationExamination);
        }

        /// <summary>
        /// Hides the main menu through a signal. The confirmation warning uses a different text for
        /// each flag, and Finish starts only from its confirm callback, without being awaited.
        /// </summary>
        public void CloseAction(bool withDebriefing)
        {
            Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(false);
            if (CustomClose != null)
            {
                CustomClose.Invoke(withDebriefing);
                return;
            }

            if (withDebriefing)
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(TextData.Get(227),
                    () => Finish(true).Forget()));
            else
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(TextData.Get(387),
                    () => Finish(false).Forget()));
        }

        /// <summary>
        /// Called once per launch after the patient is posed. The ScenarioModel is created before
        /// the check table parses its next trigger, the hint controller is created after that, and
        /// IsLaunched turns true only after OnScenarioInit has run.
        /// </summary>
        private void Init(Res languagePackageProcessRes, bool isPatientWithParent, bool olympiadMode)
        {
            InitWallHint();

            physicalExamController.Initialize();
            CurrentScenarioModel = new ScenarioModel(this);
            checkTableController.ParseNextTrigger();

            ScenarioHintsController = new ScenarioHintController(this);
            // Clearing the scroll panel's last hint lets the first self-check hint of a case count
            // as different.
            scrollHintController.LastHint = string.Empty;

            OnScenarioInit?.Invoke(new DiagnosticInitPayload(languagePackageProcessRes, isPatientWithParent, olympiadMode));
            IsLaunched = true;
            Signals.Get<ToggleCursorSignal>().Dispatch(true);
        }

        /// <summary>
        /// Speaks the hint for the current position and, for actions that advance by dialog alone,
        /// starts that dialog.
        /// </summary>
        public async UniTask PlayHint()
        {
            // Waits for the UI to unlock first, so a hint never starts during a locked sequence.
            await UniTask.WaitUntil(() => !View.IsBlocked, PlayerLoopTiming.Update);

            if (CurrentScenarioModel == null)
                return;
            if (isUnloading)
                return;

            // A pending AlternativeAction takes priority over the action at the current section
            // and action index.
            var currentAction = CurrentScenarioModel.AlternativeAction ??
                                CurrentScenarioModel
                                    .ActionsBySection[CurrentScenarioModel.SectionIndex][
                                        CurrentScenarioModel.ActionIndex];

            await UniTask.Delay(TimeSpan.FromSeconds(0.1f), PlayerLoopTiming.Update);
            // A hint is spoken only when it differs from the last one spoken, except in self-check
            // mode where it is repeated if the scroll panel shows a different hint.
            if (CurrentScenarioModel.LastHint != currentAction.Name)
            {
                CurrentScenarioModel.LastHint = currentAction.Name;
                await AnnounceHint(CurrentScenarioModel.LastHint);
            }
            else if (IsSelfcheckMode && scrollHintController.LastHint != currentAction.Name)
            {
                CurrentScenarioModel.LastHint = currentAction.Name;
                await AnnounceHint(CurrentScenarioModel.LastHint);
            }

            // Actions with no button and no triggers advance by dialog alone, so the patient is
            // prompted with "continue".
            if (currentAction.ButtonName.IsNone() && !currentAction.HasAnyTriggers)
            {
                // The optional speech and answer are turned into strings, or null when absent, for
                // the dialog call.
                var speech = currentAction.Speech.OrElse(null);
                var answer = currentAction.Answer.OrElse(null);

                if (assets.patientController != null)
                {
                    // The literal "continue" is the first argument to the dialog, and the patient
                    // controller being null skips the dialog entirely.
                    await assets.patientController.StartDialogAsync($"continue", speech, answer);
                }
            }
        }

        /// <summary>
        /// Shows the phrase, waits until the message hint panel is closed, turns the assistant to
        /// the player, and speaks the preloaded phrase. Without an assistant, null is passed as the
        /// audio source. ScenarioHintsController must already exist, because its first use has no
        /// null check.
        /// </summary>
        public async UniTask AnnounceHint(string outPhrase)
        {
            ScenarioHintsController.ShowHint(outPhrase);
            await UniTask.WaitUntil(() => !messageHintController.IsActive, PlayerLoopTiming.Update);
            ScenarioHintsController.AssistantFollowPlayer(true, true);
            await _speaker.SpeakPreloaded(outPhrase, CharacterType.Assistant,
                assets.assistantController == null
                    ? null
                    : assets.assistantController.GetAudioSource(), CancellationToken.None);
            ScenarioHintsController?.AssistantFollowPlayer();
        }

        /// <summary>
        /// Started without awaiting from LaunchInternal, so the launch finishes while the briefing
        /// is still being spoken. With no briefing text, learning mode goes straight to the first
        /// hint.
        /// </summary>
        private async UniTaskVoid AnnounceBriefing(Opt<string> textOpt)
        {
            if (!textOpt.IsSome(out var text))
            {
                if (IsLearningMode)
                    await PlayHint();

                return;
            }

            scrollHintController.SetActivePanel(true);
            scrollHintController.SetText(text);
            ScenarioHintsController.ShowHint(text);
            ScenarioHintsController?.AssistantFollowPlayer(true, true);
            await _speaker.SpeakPreloaded(text, CharacterType.Assistant,
                assets.assistantController == null
                    ? null
                    : assets.assistantController.GetAudioSource(), CancellationToken.None);
            ScenarioHintsController?.AssistantFollowPlayer();

            // After the briefing, learning mode keeps the scroll panel open for the first hint.
            // Other modes hide the panel and clear the hint.
            if (IsLearningMode)
            {
                await PlayHint();
            }
            else
            {
                scrollHintController.SetActivePanel(false);
                ScenarioHintsController?.ShowHint(string.Empty);
            }
        }

        /// <summary>
        /// Always reads the action at the current indices and ignores AlternativeAction, unlike
        /// PlayHint.
        /// </summary>
        public async UniTask AnnounceAction()
        {
            var currentAction = CurrentScenarioModel.ActionsBySection[CurrentScenarioModel.SectionIndex][
                CurrentScenarioModel.ActionIndex];

            // Actions without triggers announce nothing here.
            if (!currentAction.HasAnyTriggers)
            {
                return;
            }

            // Skip-dialog mode is turned off when the action involves a checkup or any trigger
            // that is not a service trigger.
            if (currentAction.CheckupIdTriggers.IsSome() ||
                (currentAction.ActionTriggers.IsSome(out var triggerIds) &&
                 triggerIds.All(t => !CheckTableController.IsServiceTrigger(t))))
            {
                // assets.patientController is used here without a null check, so this needs a
                // patient in the scene.
                assets.patientController.SetSkipDialogModeEnabled(false);
            }

            // The UI lock state is captured beforehand so the unlock below only undoes a lock this
            // method added, leaving an outer lock in place.
            var isUiBlocked = View.IsBlocked;
            if (!isUiBlocked)
            {
                View.LockUI();
            }

            var speech = currentAction.Speech.OrElse(null);
            var answer = currentAction.Answer.OrElse(null);

            // The dialog runs only when speech or an answer is present, and it is awaited with the
            // UI locked.
            if (!string.IsNullOrEmpty(speech) || !string.IsNullOrEmpty(answer))
            {
                View.LockUI();
                await assets.patientController.StartDialogAsync(null, speech, answer);
            }

            if (!isUiBlocked)
            {
                View.UnlockUI();
            }
        }

        /// <summary>
        /// Moves one action forward or back, then keeps moving through recursion while the landed
        /// action should be passed over.
        /// </summary>
        public void ChangeStep(bool isForward)
        {
            if (CurrentScenarioModel == null)
                return;

            // Stepping back from the very first action does nothing.
            if (CurrentScenarioModel.SectionIndex == 0 &&
                CurrentScenarioModel.ActionIndex == 0 &&
                !isForward)
            {
                return;
            }

            // Any speech in progress is stopped before the move, including when the case is about
            // to end.
            _speaker.StopSpeaking();

            // Moving forward from the last action of the last section ends the case and opens the
            // debriefing confirmation instead of advancing.
            if (CurrentScenarioModel.SectionIndex == CurrentScenarioModel.ActionsBySection.Count - 1 &&
                CurrentScenarioModel.ActionIndex ==
                CurrentScenarioModel.ActionsBySection[CurrentScenarioModel.SectionIndex].Count - 1 &&
                isForward)
            {
                // At the final action, the next trigger is still parsed and a pending alternative
                // is hinted in learning mode; otherwise the hint is cleared. CloseAction(true)
                // then asks whether to end with a debriefing.
                checkTableController.ParseNextTrigger();

                if (CurrentScenarioModel.AlternativeAction != null && IsLearningMode)
                {
                    PlayHint().Forget();
                }
                else
                {
                    ScenarioHintsController.ShowHint(string.Empty);
                }
                assets.patientController.SetSkipDialogModeEnabled(false);
                CloseAction(true);
                return;
            }

            // Crossing a section boundary resets the action index to 0 going forward, or to the
            // previous section's last action going backward.
            if (CurrentScenarioModel.ActionIndex ==
                CurrentScenarioModel.ActionsBySection[CurrentScenarioModel.SectionIndex].Count - 1 &&
                isForward)
            {
                // For example, with two sections of 3 and 2 actions, stepping forward from section
                // 0 action 2 lands on section 1 action 0, and stepping back from there returns to
                // section 0 action 2.
                CurrentScenarioModel.ActionIndex = 0;
                CurrentScenarioModel.SectionIndex++;
            }
            else if (CurrentScenarioModel.ActionIndex == 0 && !isForward)
            {
                CurrentScenarioModel.SectionIndex--;
                CurrentScenarioModel.ActionIndex =
                    CurrentScenarioModel.ActionsBySection[CurrentScenarioModel.SectionIndex].Count - 1;
            }
            else
            {
                CurrentScenarioModel.ActionIndex = isForward
                    ? CurrentScenarioModel.ActionIndex + 1
                    : CurrentScenarioModel.ActionIndex - 1;
            }

            // Index changes above happen before any trigger checks, so each recursive ChangeStep
            // call below moves one more action in the same direction.
            var currentAction = CurrentScenarioModel.GetRequiredAction();
            var unorderedTriggers = CurrentScenarioModel.GetUnorderedTriggersInSection();

            // Moving forward skips an action whose trigger was already completed at least as many
            // times as the scenario selects it; for example a trigger selected twice in the
            // scenario is skipped only after it has been completed twice.
            if (isForward)
            {
                foreach (var trigger in currentAction.Triggers)
                {
                    if (checkTableController.CompletedTriggerIDs.Contains(trigger.ID) &&
                        CurrentScenarioModel.CountOfSelectedTriggerInScenario(trigger.ID) <=
                        checkTableController.CountOfSelectedIDInCompletedTriggers(trigger.ID))
                    {
                        // The return after the recursive call means a skipped action is handled
                        // only once, and the recursion carries on from the next position.
                        ChangeStep(true);
                        return;
                    }
                }
            }

            // Actions carrying a "skip" trigger are passed over in either direction.
            if (currentAction.Triggers.Any(a => a.ID == "skip"))
            {
                ChangeStep(isForward);
                return;
            }

            // An action is also passed over when every trigger is done and each belongs to the
            // section's unordered triggers, since those may be completed in any order.
            if (unorderedTriggers != null &&
                currentAction.Triggers.All(a => a.IsDone && unorderedTriggers.Any(u => u.ID == a.ID)))
            {
                ChangeStep(isForward);
                return;
            }

            // A "PatientInClothes" action with a clothed patient is auto-completed as correct when
            // the case has no physical-exam checkups; otherwise it is registered and the step does
            // not move.
            if (currentAction.Triggers.Any(a => a.ID == "PatientInClothes") &&
                !assets.patientController.IsNaked)
            {
                // The shortcut applies only when no checkup in the runtime data is one of
                // Config.PhysicalExamIDs. Only the first trigger of the action is marked.
                if (!RuntimeData.CheckUps.Any(x => Config.PhysicalExamIDs.Contains(x.Id)))
                {
                    currentAction.Triggers.First().SetCorrect(true);
                    currentAction.Triggers.First().SetDone();
                    currentAction.IsDoneInOrder = true;
                    ChangeStep(isForward);
                    return;
                }

                // Registering the invocation here neither moves the step nor plays a hint.
                checkTableController.RegisterTriggerInvoke("PatientInClothes");
                return;
            }

            // Going backward never stops on an action whose triggers are all done; it keeps
            // stepping back.
            if (currentAction.Triggers.All(x => x.IsDone) &&
                !isForward)
            {
                ChangeStep(false);
                return;
            }
			
            // The next trigger is parsed, and in learning mode a hint is played, only when the
            // step lands on an action that is not passed over.
            checkTableController.ParseNextTrigger();
            if (IsLearningMode)
            {
                PlayHint().Forget();
            }
        }
        /// <summary>
        /// Marks every tracked trigger with this id as done and jumps to the fully completed action
        /// closest to the current position; the action displaced by the jump is kept as
        /// AlternativeAction.
        /// </summary>
        public void SwitchTrigger(string id, bool changeStep = true, bool isRight = true)
        {
            var actionID = "";
            var actionIDs = new List<(string actionID, int index)>();

            // triggerPosition counts triggers, not actions, across all tracked actions, while
            // actionPosition below counts actions; the distances compared later mix these two scales.
            var triggerPosition = 0;
            foreach (var action in CurrentScenarioModel.AllTrackedActions)
            {
                foreach (var trigger in action.Triggers)
                {
                    // Every matching trigger in every tracked action is marked, not just the
                    // first. IsDoneInOrder is cleared on each of those actions even when the
                    // action is not fully done.
                    if (trigger.ID == id)
                    {
                        trigger.SetDone();
                        trigger.SetCorrect(isRight);

                        action.IsDoneInOrder = false;
                        if (action.Triggers.All(x => x.IsDone))
                        {
                            actionIDs.Add((action.ID, triggerPosition));
                        }
                    }

                    triggerPosition++;
                }
            }

            if (actionIDs.Count > 0)
            {
                var currentRuntimeId = CurrentScenarioModel.ActionsBySection[CurrentScenarioModel.SectionIndex]
                    [CurrentScenarioModel.ActionIndex].RuntimeId;
                var actionPosition = 0;
                var nearActionIndex = 0;
                // The current position is counted across all sections in dictionary order. If the
                // current action is not found, nearActionIndex stays 0.
                foreach (var action in CurrentScenarioModel.ActionsBySection.SelectMany(section => section.Value))
                {
                    if (action.RuntimeId == currentRuntimeId)
                    {
                        nearActionIndex = actionPosition;
                        break;
                    }

                    actionPosition++;
                }

                // For example, with candidates at 1 and 5 and a current position of 3, both are 2
                // away, so the later candidate at 5 ends up chosen.
                var oldOffset = Math.Abs(actionIDs[0].index - nearActionIndex);
                actionID = actionIDs[0].actionID;
                // A completed action matching the stored AlternativeAction wins outright;
                // otherwise "<=" lets a later candidate at equal distance replace an earlier one.
                foreach (var item in actionIDs)
                {
                    if (CurrentScenarioModel.AlternativeAction != null &&
                        item.actionID == CurrentScenarioModel.AlternativeAction.RuntimeId)
                    {
                        actionID = item.actionID;
                        break;
                    }

                    var newOffset = Math.Abs(item.index - nearActionIndex);
                    if (newOffset <= oldOffset)
                    {
                        oldOffset = newOffset;
                        actionID = item.actionID;
                    }
                }
            }

            // No action became fully done, so position and AlternativeAction are left untouched.
            if (string.IsNullOrEmpty(actionID))
                return;

            // The first action in section order with the chosen runtime id becomes the new
            // position.
            foreach (var section in CurrentScenarioModel.ActionsBySection)
            {
                for (var index = 0; index < section.Value.Count; index++)
                {
                    var action = section.Value[index];
                    if (action.RuntimeId != actionID)
                        continue;

                    // Only the first jump records the displaced action; it is cleared once the
                    // jump lands back on that same action.
                    CurrentScenarioModel.AlternativeAction ??=
                        CurrentScenarioModel.ActionsBySection[CurrentScenarioModel.SectionIndex]
                            [CurrentScenarioModel.ActionIndex];

                    CurrentScenarioModel.SectionIndex = section.Key;
                    CurrentScenarioModel.ActionIndex = index;

                    if (CurrentScenarioModel.AlternativeAction.RuntimeId ==
                        CurrentScenarioModel.ActionsBySection[CurrentScenarioModel.SectionIndex]
                            [CurrentScenarioModel.ActionIndex].RuntimeId)
                    {
                        CurrentScenarioModel.AlternativeAction = null;
                    }

                    // With changeStep false the position stays on the completed action. Otherwise
                    // ChangeStep(true) advances from it and also passes over any completed actions
                    // that follow.
                    if (!changeStep)
                        break;

                    ChangeStep(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Called by both finish paths before the report is generated. Complaint and anamnesis
        /// selectors that have a chosen answer are registered by trigger id through the check
        /// table, with false as the second argument. The lab, instrumental, diagnosis and treatment
        /// selectors register their own unsaved actions. Visual exam and abdominal palpation
        /// register theirs unconditionally.
        /// </summary>
        void ForceEndIncompleteSections()
        {
            if (complaintSelectorController.IsAnyAnswerChosen)
            {
                Debug.Log("ForceEndIncompleteSections: ComplainSelectorController");
                checkTableController.RegisterTriggerInvokeNoBlackout("SelectComplaint", false);
            }

            if (anamnesisDiseaseSelectorController.IsAnyAnswerChosen)
            {
                Debug.Log("ForceEndIncompleteSections: anamnesisDiseaseSelectorController");
                checkTableController.RegisterTriggerInvokeNoBlackout("SelectAnamDisease", false);
            }

            if (anamnesisLifeSelectorController.IsAnyAnswerChosen)
            {
                Debug.Log("ForceEndIncompleteSections: anamnesisLifeSelectorController");
                checkTableController.RegisterTriggerInvokeNoBlackout("SelectAnamLife", false);
            }

            visualExamController.RegisterUnsavedActions();
            AbdPalpationController.RegisterUnsavedActions();

            // Each incomplete physical-exam section is registered by its key, and the set is reset
            // afterwards so a second call does not register them again.
            var incompletedSections = physicalExamController.IncompletedSections;
            if (incompletedSections.Any())
            {
                foreach (var incompletedSection in incompletedSections)
                {
                    Debug.Log($"ForceEndIncompleteSections (PhysicalExamSection): {incompletedSection.Key}");
                    checkTableController.RegisterTriggerInvokeNoBlackout(incompletedSection.Key, false);
                }

                physicalExamController.ResetIncompleteSections();
            }

            if (labSelectorController.IsAnyAnswerChosen)
            {
                Debug.Log("ForceEndIncompleteSections: labSelectorController");
                labSelectorController.RegisterUnsavedActions();
            }

            if (instrumentalSelectorController.IsAnyAnswerChosen)
            {
                Debug.Log("ForceEndIncompleteSections: InstrumentalSelectorController");
                instrumentalSelectorController.RegisterUnsavedActions();
            }

            if (diagnosisSelectorController.IsAnyAnswerChosen)
            {
                Debug.Log("ForceEndIncompleteSections: DiagnosisSelectorController");
                diagnosisSelectorController.RegisterUnsavedActions();
            }

            if (treatmentSelectorController.IsAnyAnswerChosen)
            {
                Debug.Log("ForceEndIncompleteSections: TreatmentSelectorController");
                treatmentSelectorController.RegisterUnsavedActions();
            }
        }

        /// <summary>
        /// Looks up the scene object by name and adds a WallHint component to it. When the object
        /// is absent, _wallHint stays null.
        /// </summary>
        private void InitWallHint()
        {
            var go = GameObject.Find("VA456");
            if (go == null) return;

            _wallHint = go.AddComponent<WallHint>();
        }

        /// <summary>
        /// Creates the wall hint on first request. While the scene object is missing, every call
        /// retries the lookup and returns null.
        /// </summary>
        public WallHint GetWallHint()
        {
            if (_wallHint == null)
            {
                InitWallHint();
            }
            return _wallHint;
        }

        /// <summary>
        /// Pausing sets Time.timeScale to 0, which also halts any Update-timed delays used
        /// elsewhere in this controller.
        /// </summary>
        void Pause()
        {
            // Toggles between a frozen time scale with speech paused and normal time with speech
            // resumed, and swaps the pause button icon to match.
            var pauseButtonUi = View.btn_Pause;
            if (_isPauseOn)
            {
                Time.timeScale = 1;
                pauseButtonUi.SetIconSprite(View.GetPauseOnSprite());
                _speaker.ResumeSpeaking();
                _isPauseOn = false;
            }
            else
            {
                Time.timeScale = 0;
                pauseButtonUi.SetIconSprite(View.GetPauseOffSprite());
                _speaker.PauseSpeaking();
                _isPauseOn = true;
            }
        }

        /// <summary>
        /// Resumes only if paused, and leaves a running game untouched. It never pauses.
        /// </summary>
        public void DisablePause()
        {
            var pauseButtonUi = View.btn_Pause;
            if (_isPauseOn)
            {
                Time.timeScale = 1;
                pauseButtonUi.SetIconSprite(View.GetPauseOnSprite());
                _speaker.ResumeSpeaking();
                _isPauseOn = false;
            }
        }

        #region ScenarioControllerBase

        /// <summary>
        /// Matches compares these strings with the scenario type converted to text.
        /// </summary>
        public override IEnumerable<string> GetSupportedScenarioTypes()
        {
            return new[]
            {
                "0",
                "4",
                "5"
            };
        }

        /// <summary>
        /// Any case that is not a ScenarioSelectorData is rejected.
        /// </summary>
        public bool Matches(Case @case)
        {
            return @case is ScenarioSelectorData scenario
                   && GetSupportedScenarioTypes().Contains(scenario.ScenarioType.ToString());
        }


        /// <summary>
        /// Prefetches everything a launch downloads without instantiating the scene; on success
        /// with no parent the case is cached as not yet launched, while a parent case returns the
        /// parent prefetch result.
        /// </summary>
        public async UniTask<Res> FetchAsync(Case @case, CancellationToken cancellationToken)
        {
            // String results here are returned as errors of the Res type.
            if (!Matches(@case))
                return "Unsupported case";

            ScenarioSelectorData scenario = (ScenarioSelectorData)@case;

            if (!scenario.CheckTableId.IsSome(out var checkTableId))
                return "CheckTable is not defined";

            if ((await PrefetchSceneAndModel(scenario.GetLocationKey(), scenario.GetModelKey(), cancellationToken))
                .IsErr(out var prefetchModelAndSceneErr))
                return prefetchModelAndSceneErr;

            if ((await LoadRuntimeData(_s3ConfigProvider.S3Config.BooksConfig.GetBooksCurrentPath(), scenario.id, cancellationToken)).IsErr(out var runtimeLoadErr, out var runtimeRaw))
                return runtimeLoadErr;

            if (ScenarioRuntimeData.FromRaw(runtimeRaw, scenario.PatientId.Unwrap(), DbRef).IsErr(out var runtimeCreateErr, out var runtimeData))
                return $"Failed to create ScenarioRuntimeData from raw: {runtimeCreateErr}";


            // FirstOrDefault plus a null check returns an error here. The launch path uses First
            // instead.
            CheckTable checkTable = DbRef.SourceLoader.CheckTables.FirstOrDefault(c => c.Id == checkTableId);
            if (checkTable == null)
                return "CheckTable is not found";

            // Prefetching passes no warmup service, while LaunchInternal passes
            // MediaWarmupService.
            if (await _diagnosticMediaPreloader.PreDownloadMediaFiles(runtimeData, Opt<IMediaWarmupService>.None(), cancellationToken) is FailedLoadStatus)
                return "Failed to download media";

            var isCaseWithParent = scenario.ParentId.IsSome(out var parentId);
            if (await _diagnosticMediaPreloader.PreDownloadSpeech(scenario, checkTable, runtimeData, true, isCaseWithParent, cancellationToken) is FailedLoadStatus)
                return "Failed to download speech";

            if (isCaseWithParent)
                return await PrefetchAddressableWithKey("DP" + parentId, cancellationToken);

            // The false flag caches the case as prefetched but not launched. A successful launch
            // adds it again with true.
            CaseCache.AddCachedScenario(scenario.id, _language.CurrentLanguage, false);
            return Res.Ok();
        }

        /// <summary>
        /// MidLaunch fires after the case is fully set up and just before the loading blackout
        /// hides. MidFinish fires once the finish guards pass and the token has been reset.
        /// </summary>
        public event Action<ScenarioSelectorData> MidLaunch;
        public event Action MidFinish;

        public override bool IsRunning() => IsLaunched;

        /// <summary>
        /// IsLoading stays set for the whole of LaunchInternal, including its early error returns.
        /// </summary>
        public override async UniTask<ICaseLoadStatus> Launch(
            ScenarioSelectorData scenario,
            CaseMode launchingMode,
            ArrayList args)
        {
            IsLoading = true;
            var res = await LaunchInternal(scenario, launchingMode, args);
            IsLoading = false;
            return res;
        }

        private async UniTask<ICaseLoadStatus> LaunchInternal(
            ScenarioSelectorData scenario,
            CaseMode launchingMode,
            ArrayList args)
        {
            Debug.Log($"[Launcher] Started Diagnostic scenario -> ID: {scenario.id} Name: {scenario.name}.");

            SessionData.Set(SessionData.Key.CurrentScenario, $"DIAGNOSTIC - ID: {scenario.id} | Name: {scenario.name} | Mode: {launchingMode}");

            ShowLoadingLogSignal.Send("Launching");

            // Null args count as a non-olympiad launch. An olympiad launch locks the home button.
            IsCurrentScenarioWasLaunchedInOlympiadMode = args?.Contains("olympiad") ?? false;
            View.SetHomeButtonLockStatus(IsCurrentScenarioWasLaunchedInOlympiadMode);
            
            mode = launchingMode;
            SelectorData = scenario;

            ShowLoadingLogSignal.Send("Preparing data");

            // A missing check table id unloads before anything is downloaded or created.
            if (!scenario.CheckTableId.IsSome(out var checkTableId))
            {
                Unload();
                return new FailedLoadStatus("CheckTable is not defined", FailedLoadStatus.ErrorType.InvalidData);
            }

            // A fresh token source is created for this launch, and the loading screen's cancel
            // button is bound to its Cancel.
            ResetCTS();
            loading.SetCancelButton(_cts.Cancel);

            // Only cancellation aborts the launch here. An error result is not fatal and reaches
            // Init inside the payload.
            Res languagePackageProcessRes;
            try
            {
                languagePackageProcessRes = await ProcessLanguagePackage(_cts.Token);
            }
            catch (OperationCanceledException)
            {
                Unload();
                return new FailedLoadStatus("", FailedLoadStatus.ErrorType.Cancelled);
            }
            loading.SetTitle(Core.Books.TextData.Get(357));

            var modelLoad = await LoadSceneAndModel(scenario.GetLocationKey(), scenario.GetModelKey(), true);
            if (modelLoad is FailedLoadStatus err3)
            {
                Unload();
                return err3;
            }

            // The model is kept from here on so Unload can release it through Addressables; every
            // later early return inside the try leaves it loaded until Unload runs.
            _model = (modelLoad as SuccessModelLoadStatus).Model;

            try
            {
                ShowLoadingLogSignal.Send("Loading configuration");
                LoadAnimator();

                if ((await LoadRuntimeData(_s3ConfigProvider.S3Config.BooksConfig.GetBooksCurrentPath(),
                    scenario.id, _cts.Token)).IsErr(out var runtimeLoadErr, out var runtimeRawData))
                    return new FailedLoadStatus($"Failed to load raw runtime data: {runtimeLoadErr}", FailedLoadStatus.ErrorType.LoadFailed);

                // The out argument writes RuntimeData directly, so a failed conversion can leave
                // the field changed.
                if (ScenarioRuntimeData.FromRaw(runtimeRawData, scenario.PatientId.Unwrap(), DbRef).IsErr(out var runtimeCreateErr, out RuntimeData))
                    return new FailedLoadStatus($"Failed to create ScenarioRuntimeData from raw: {runtimeCreateErr}", FailedLoadStatus.ErrorType.InvalidData);

                _speaker.SetCharacterTypeGender(CharacterType.Patient, (CharacterGender)RuntimeData.Patient.AgePeriod.Gender.Value);
                
                ShowLoadingLogSignal.Send("Loading essential data");
                // First requires the check table id to exist among the loaded check tables.
                checkTableController.CurrentStatusCheckTable = DbRef.SourceLoader.CheckTables.First(c => c.Id == checkTableId);

                var isCaseWithParent = scenario.ParentId.IsSome(out var parentId);

                // Media and speech are pre-downloaded only when the network flag is set; offline
                // launches rely on what is already cached.
                if (SessionData.Get(SessionData.Key.Network, true))
                {
                    if (await _diagnosticMediaPreloader.PreDownloadMediaFiles(RuntimeData, Opt<IMediaWarmupService>.Some(MediaWarmupService), _cts.Token) is FailedLoadStatus err)
                        return err;

                    if (await _diagnosticMediaPreloader.PreDownloadSpeech(scenario, checkTableController.CurrentStatusCheckTable, RuntimeData, isCaseWithParent, false, _cts.Token) is FailedLoadStatus err2)
                        return err2;
                }

                //CONTACT POINTS
                contactPointManager = _container
                    .InstantiatePrefab(contactPointManagerPrefab)
                    .GetComponent<ContactPointManager>();

                var contactPoint = RuntimeData.Patient.AgePeriod.ContactPointCategory.ToString();
                contactPointManager.Init(contactPoint, this);

                ShowLoadingLogSignal.Send("Loading points");
                // Points are hidden for patients whose age period ends above 12.
                var hideManager = RuntimeData.Patient.AgePeriod.AgeEnd > 12;
                // For example, an age period ending at 12 keeps the points visible, and one ending
                // at 13 hides them.
                await _pointDetector.Init(_model, hideManager, RuntimeData.Patient.PointsOffset,
                    contactPointManager.contactPoints.Values.ToList(), _cts.Token);

                // The steps below use assets.patientController directly, so the launch relies on
                // this scene object being found.
                var patientScene = GameObject.Find("VA304");
                if (patientScene != null)
                {
                    assets.patientController =
                        _container.InstantiateComponent<PatientController>(patientScene);
                    // The patient model becomes a child of the patient controller, and its
                    // transform is handed to the controller before Init.
                    _model.transform.SetParent(assets.patientController.transform);
                    assets.patientController.model = _model.transform;
                    assets.patientController.Init(this, isCaseWithParent);
                }

                if (isCaseWithParent)
                {
                    Debug.Log("[DiagnosticControllerLoader] Scenario with Parent identificated");
                    // The parent controller is created even in offline mode, but the parent model,
                    // its animator and its pose are loaded only when offline mode is off.
                    var parentScene = GameObject.Find("VA480");
                    assets.parentController = _container.InstantiateComponent<Characters.Parent.ParentController>(parentScene);
                    if (!_appConfig.Get(AppConfig.AppConfig.Type.OfflineMode))
                    {
                        Debug.Log($"[DiagnosticControllerLoader] Started downloadin ParentModel for ID: {parentId}");
                        // The parent model is loaded from the addressable key formed by prefixing
                        // "DP" to the parent id, the same key FetchAsync prefetches.
                        var parentModelStatus = await LoadModel("DP" + parentId);
                        if (parentModelStatus is FailedLoadStatus modelParentError)
                        {
                            Debug.Log($"Can't load ParentAssetModel with ID: {parentId}");
                            // Failing to load the parent model unloads the case and returns that
                            // failure.
                            Unload();
                            return modelParentError;
                        }

                        _parentModel = (parentModelStatus as SuccessModelLoadStatus).Model;
                        _parentModel.transform.SetParent(assets.parentController.transform);
                        assets.parentController.model = _parentModel.transform;
                        LoadParentAnimator();
                        assets.parentController.Init(this, _playerManager);

                        // A missing parent state id fails the launch with the parent already
                        // created and the patient model still loaded.
                        if (!RuntimeData.ParentStateId.IsSome(out var parentStateId))
                            return new FailedLoadStatus("Parent state id is empty", FailedLoadStatus.ErrorType.InvalidData);

                        Debug.Log($"[DiagnosticControllerLoader] Activate anim for defaultPose: {parentStateId}");
                        // Parent state 1 plays the moving animation and any other state the idle
                        // one; InitAssistant also hides the assistant model for state 1.
                        await assets.parentController.ActivateAnimCommand(parentStateId == 1 ? Characters.Patient.PatientAnimCommands.ParentMove : Characters.Patient.PatientAnimCommands.ParentIdle);
                        PaintModelCloth(assets.parentController.model);
                    }

                    Debug.Log($"[DiagnosticControllerLoader] Getting parent gender...");
                    // The parent's gender is read in both online and offline mode. First requires
                    // the parent id to exist in DbRef.Patients.
                    var parentGender = DbRef.Patients.First(p => p.Id == parentId).AgePeriod.Gender.Value;
                    _speaker.SetCharacterTypeGender(CharacterType.Parent, (CharacterGender)parentGender);
                }

                // InitAssistant reads ParentStateId, so it runs after the parent setup. Clothes
                // colours are then applied to the patient model.
                InitAssistant();
                PaintModelCloth(assets.patientController.model);

                // Without a patient state id, pose 1 is used.
                int patientDefaultPose;
                if (!RuntimeData.PatientStateId.IsSome(out var defaultPose))
                {
                    Debug.Log("===> <color=red>Error: Patient default pose is empty! Use default pose -> 1...</color>");
                    patientDefaultPose = 1;
                }
                else
                {
                    Debug.Log($"===> <color=green>Finded patient default pose -> {defaultPose}</color>");
                    patientDefaultPose = defaultPose;
                }

                ShowLoadingLogSignal.Send("Preparing patient");
                // The main camera is always selected first and then replaced by the chair-or-table
                // camera for table-mode cases.
                physicalExamController.SwitchCamera(ChangePlayerManagerCameraType.Type.Main);

                if (scenario.IsTableMode())
                {
                    physicalExamController.SwitchCamera(ChangePlayerManagerCameraType.Type.ChairOrTable);
                }

                ShowLoadingLogSignal.Send("Preparing environment");
                // The couch is set before the patient state is launched with the chosen pose.
                await SetCouchPosition();

                await assets.patientController.LaunchPatientStateById(patientDefaultPose, true, false, _cts.Token);

                // The one-second wait lets the default-pose animation settle before the body
                // collider is rebaked, so the collider matches the posed mesh rather than the bind
                // pose.
                await UniTask.Delay(TimeSpan.FromSeconds(1), PlayerLoopTiming.Update); // because playing animation
                assets.patientController.RebakeBodyCollider();
                
                // A failure inside Init is logged and swallowed, so the launch still reports
                // success and the briefing, exam setup and timer below still run.
                try
                {
                    Init(languagePackageProcessRes, isCaseWithParent, IsCurrentScenarioWasLaunchedInOlympiadMode);
                }
                catch (Exception exception)
                {
                    Debug.LogError($"Failed to start Case: {scenario.id} when getting data for initialize DiagnosticController. Check next exceptions...{exception}");
                }

                // The systems window starts hidden, and exam availability is checked before the
                // examination entries are rebuilt.
                GetSystemsWindow().SetVisibility(false);
                AnnounceBriefing(scenario.Briefing).Forget();
                CheckExamsInStatus();
                SetupExaminations();

                // The Unity bool check skips this block when no live-palpation controller exists.
                // It also runs only for mannequin cases, and an audio load failure is logged
                // without stopping the launch.
                if (_livePalpController && scenario.IsUserSelectedMannequin)
                {
                    if ((await _livePalpController.LoadAudio(RuntimeData.Patient.AgePeriod.Gender.Value,
                        _language.CurrentLanguage.LanguageCode, _cts.Token)).IsErr(out var livePalpAudioLoadErr))
                    {
                        Debug.LogError($"[{nameof(DiagnosticController)}] Failed to load livePalp audio: {livePalpAudioLoadErr.Message}");
                    }

                    _livePalpController.IsInCase = true;
                    _declinedPalpation = false;
                }

                MidLaunch?.Invoke(scenario);

                (await _blackout.ShowAndGetHideTask()).FireOperation();
                // The token that loading used is cancelled once the blackout hides, so the loading
                // screen's cancel button can no longer abort a case that has already started.
                ResetCTS();

                StartTime = DateTime.Now;
                // A case with no time limit passes 0, and the timer callback does nothing.
                StartTimer(scenario.TimeLimit.OrElse(0), launchingMode, _ => { });

                // True marks the case as launched in the cache.
                CaseCache.AddCachedScenario(scenario.id, _language.CurrentLanguage, true);

                return new SuccessCaseLoadStatus();
            }
            catch (OperationCanceledException)
            {
                return new FailedLoadStatus("", FailedLoadStatus.ErrorType.Cancelled);
            }
        }
        
        /// <summary>
        /// Returns an error without downloading when offline, in learning mode, or when no LLM
        /// model is available outside olympiad mode; the caller passes the result on to Init.
        /// </summary>
        async UniTask<Res> ProcessLanguagePackage(CancellationToken cancellationToken)
        {
            // The checks run in order: network, learning mode, then LLM availability. The LLM
            // check is skipped in olympiad mode. Each failure returns a message without
            // downloading anything.
            if (!SessionData.Get(SessionData.Key.Network, true))
                return "[DiagnosticController] ProcessLanguagePackage: network unstable";
            
            if (mode == CaseMode.Learning)
                return "[DiagnosticController] ProcessLanguagePackage: AI chat is not available in learning mode";

            if (!IsCurrentScenarioWasLaunchedInOlympiadMode &&
                _largeLanguageModelProvider.GetModel(string.Empty).IsErr(out var modelErr))
            {
                return
                    $"[{nameof(DiagnosticController)}] ProcessLanguagePackage: LLM not available: {modelErr}";
            }

            var isDownloadSucceed = false;
            // The download repeats while the learner chooses to retry after a failure; declining
            // ends with an error result.
            do
            {
                if ((await _speechRecognizerProvider.CheckAndDownloadLanguagePackage(
                        loading,
                        _apiAccessProvider.GetApiAccess(),
                        _language, cancellationToken)
                    ).IsErr(out var err))
                {
                    // The nullable answer stays null until the learner presses one of the two
                    // warning buttons.
                    bool? answer = null;
                    // The "#" in the localized message is replaced with the download error text.
                    Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(
                        Core.Books.TextData.Get(626).Replace("#", err.Message),
                        () => answer = true,
                        () => answer = false));
                    // Waiting for the answer is tied to _cts, so cancelling the loading screen
                    // throws and the launch ends as cancelled.
                    await UniTask.WaitWhile(() => answer == null, PlayerLoopTiming.Update, _cts.Token);
                    // Declining breaks out with the failure result, and accepting loops to try the
                    // download again.
                    if (!answer.Value)
                        break;
                }
                else
                {
                    isDownloadSucceed = true;
                    break;
                }
            } while (true);

            return isDownloadSucceed ? Res.Ok() : "[DiagnosticController] ProcessLanguagePackage: Failed to download language pack";
        }
        
        /// <summary>
        /// Without a bed, this returns at once with no wait. Otherwise the bed is set without
        /// awaiting, followed by a fixed 0.1 second wait.
        /// </summary>
        async UniTask SetCouchPosition()
        {
            if (assets.bed == null)
            {
                return;
            }
            assets.bed.Set(false).Forget();
            await UniTask.Delay(TimeSpan.FromSeconds(0.1f), PlayerLoopTiming.Update);
        }
        
        /// <summary>
        /// For example, parent state 1 hides the assistant model, offline mode also hides it, and
        /// any other case shows it.
        /// </summary>
        void InitAssistant()
        {
            if (assets.assistantController == null)
            {
                return;
            }
            var hasParent = RuntimeData.ParentStateId.IsSome(out var parentStateId);
            if(_appConfig.Get(AppConfig.AppConfig.Type.OfflineMode) ||
               (hasParent && parentStateId == 1))
            {
                assets.assistantController.SetAssistantModelStatus(false);
                return;
            }
            
            assets.assistantController.SetAssistantModelStatus(true);
        }

        /// <summary>
        /// The media warmup service is cleared before FinishInternal runs, and IsLoading covers the
        /// whole finish.
        /// </summary>
        public override async UniTask Finish(bool isWithDebriefing, string critical = null, CancellationToken token = new CancellationToken())
        {
            IsLoading = true;
            MediaWarmupService.Clear();
            await FinishInternal(isWithDebriefing);
            IsLoading = false;
        }

        /// <summary>
        /// isUnloading guards against re-entry while a finish is in progress; it is reset at the
        /// end even after an exception.
        /// </summary>
        private async UniTask FinishInternal(bool isWithDebriefing)
        {
            // The finished signal is sent even when the finish is then skipped because the case is
            // unloading or not running.
            Signals.Get<CaseControllerFinishedSignal>().Dispatch();
            if (isUnloading)
                return;

            if (!IsRunning())
                return;

            // Resetting the token cancels work still bound to the launch token, such as loaders or
            // dialogs, before the teardown begins.
            isUnloading = true;
            ResetCTS();

            MidFinish?.Invoke();

            try
            {
                if (IsCurrentScenarioWasLaunchedInOlympiadMode)
                {
                    await FinishOlympiad();
                }
                else
                {
                    await FinishDefault(isWithDebriefing);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[{nameof(DiagnosticController)}] Failed to finish scenario: {ex}");
                _blackout.Reset();
                loading.Hide();
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(Core.Books.TextData.Get(432)));
                OpenMainMenu();
            }

            isUnloading = false;
        }

        /// <summary>
        /// Tears down a normal case in a fixed order: it stops speech and exams, flushes unsaved
        /// answers, builds the report, destroys the characters, disposes the controllers, loads the
        /// start scene, hides the blackout, then opens the debriefing or the menu and unloads.
        /// </summary>
        private async UniTask FinishDefault(bool isWithDebriefing)
        {
            Debug.Log("[REPORT] Started scenario finish.");
            _speaker.StopSpeaking();
            loading.Show(Core.Books.TextData.Get(210));

            Debug.Log("[REPORT] Exit from current exam if exists.");
            // The current physical exam is exited before events are cancelled, so the camera
            // returns to the main view.
            await physicalExamController.OnModeExit(true, ChangePlayerManagerCameraType.Type.Main);
            
            Debug.Log("[REPORT] Turn off current async invokes and speak.");
            View.Stage1Begin.CancelCurrentExecutedEvents();
            messageHintController.SkipCurrentAction(true);
            if (assets.patientController != null)
            {
                assets.patientController.ResetCTS();
            }
            View.SetCanvasStatus(false);
            OnStartFinishScenario?.Invoke();

            Debug.Log("[REPORT] Return to free camera.");
            physicalExamController.SwitchCamera(ChangePlayerManagerCameraType.Type.Main);

            Debug.Log("[REPORT] Force end incomplete sections."); 
            // Unsaved answers are force-registered before the report is generated so they count in
            // the score.
            ForceEndIncompleteSections();
			
            // PlayerPrefs is read here, before teardown, and the flag only applies in exam mode.
            var profMode = PlayerPrefs.HasKey("PROF_MODE") && IsExamMode;

            // Any item in the learner's hands is returned before the report is built.
            assets.ReturnItemInHands();

            // The score stays 0 without a debriefing. For example, with a course requiring 50
            // outside learning mode, that 0 makes ShowMessageAboutCourse show the failure warning.
            var score = 0;
            if (isWithDebriefing)
            {
                // Learning mode uses the algorithm report unless offline features are disabled;
                // all other cases use the primary report.
                if (mode == CaseMode.Learning && !SessionData.Get(SessionData.Key.OfflineFeaturesDisables, false))
                {
                    // Algo returns the score directly. Primary returns a tuple whose first item is
                    // the score.
                    score = await _reportGenerator.Algo(this, _userNameProvider.UserName);
                    Signals.Get<UpdateStatisticsSignal>().Dispatch();
                    _debriefingController.InitAlgo();
                }
                else
                {
                    var final = await _reportGenerator.Primary(this, false, _userNameProvider.UserName);
                    score = final.Item1;
                    Signals.Get<UpdateStatisticsSignal>().Dispatch();
                    _debriefingController.Init(mode);
                }
            }

            _visitedEFastPoints.Clear();

            // The live-palpation controller is disconnected and marked as outside a case. Its
            // event subscriptions remain, because only OnDestroy removes them.
            if (_livePalpController)
            {
                _livePalpController.Disconnect();
                _livePalpController.IsInCase = false;
            }

            // The patient and parent objects are destroyed. Only the parent reference is cleared
            // here.
            if (assets.patientController != null)
            {
                Destroy(assets.patientController.gameObject);
            }
			
            if (assets.parentController != null)
            {
                Destroy(assets.parentController.gameObject);
            }
			
            assets.parentController = null;

            Debug.Log("[REPORT] Dispose all exists controllers.");
            // The controllers are disposed while the case scene is still loaded, before the start
            // scene is set up.
            DisposeAllControllers();

            await _sceneLoader.InitStartScene();

            var blackoutSignals = await _blackout.ShowAndGetHideTask();
            loading.Hide();
            Debug.Log("[REPORT] Turn off blackout.");
            blackoutSignals.FireOperation();

            // Prof mode waits for the examiner's confirmation after the blackout hides and before
            // the menu or debriefing opens.
            if (profMode)
            {
                Debug.Log("[REPORT] Prof mode activated. Awaiting ProfPinModal window...");
                await ExaminatorAwaiter.WaitConfirmation(default);
                Debug.Log("[REPORT] Prof mode closed. Continue scenario finish...");
            }

            Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(false);
			
            // The debriefing popup opens only when a debriefing was requested and its controller
            // was initialised; otherwise the main menu opens.
            if (isWithDebriefing && _debriefingController.isInit)
                Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.Debriefing);
            else OpenMainMenu();

            // The clock signal is sent and the case is unloaded only after the menu or debriefing
            // has been requested.
            Signals.Get<StartClockSignal>().Dispatch();
			
            Unload();

            Debug.Log("[REPORT] Scenario succesfully finished.");
            // The course message uses the score computed above, after the case data has been
            // cleared.
            ShowMessageAboutCourse(score);
        }

        /// <summary>
        /// Does nothing unless course parameters are stored in SessionData. For example, in
        /// learning mode a score of 0 shows text 591, while a score of 1 shows text 588 with the
        /// level text and the acceptable score truncated to an integer, so 75.9 becomes "75".
        /// </summary>
        private void ShowMessageAboutCourse(double scenarioScore)
        {
            if (!SessionData
                    .Get(
                        SessionData.Key.CurrentCourseTags,
                        Opt<(int level, double acceptableScore)>.None())
                    .IsSome(out var currentCourseParams))
            {
                return;
            }

            var (currentCourseLevel, acceptableScore) = currentCourseParams;
            if (IsLearningMode)
            {
                // In learning mode any score of 1 or more counts as passing; other modes compare
                // with the course's acceptable score and stay silent on a pass.
                if (scenarioScore >= 1)
                {
                    // The level text is the entry at 207 plus the course level, upper-cased.
                    var personality = TextData.Get(207 + currentCourseLevel).ToUpper();
                    var requiredPoints = ((int)acceptableScore).ToString();
                    var message = TextData.Get(588).Replace("@", personality).Replace("#", requiredPoints);
                    Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(message));
                }
                else
                {
                    Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(591)));
                }
            }
            else
            {
                if (scenarioScore >= acceptableScore)
                    return;

                var personality = TextData.Get(207 + currentCourseLevel).ToUpper();
                var message = TextData.Get(589).Replace("@", personality);
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(message));
            }
        }

        /// <summary>
        /// An olympiad case opens the rating module when the leaderboard flag is set and otherwise
        /// Home. A non-olympiad case opens course passing when course parameters exist and
        /// otherwise Home.
        /// </summary>
        private void OpenMainMenu()
        {
            var mainMenuModuleId = MainMenuModuleId.Home;
            if (IsCurrentScenarioWasLaunchedInOlympiadMode)
            {
                if (SessionData.Get(SessionData.Key.DisplayOlympiadLeaderboardAfterCaseFinished, false))
                {
                    mainMenuModuleId = MainMenuModuleId.Rating;
                }
            }
            else if (SessionData.Get(
                    SessionData.Key.CurrentCourseTags,
                    Opt<(int level, double acceptableScore)>.None())
                .IsSome())
            {
                mainMenuModuleId = MainMenuModuleId.NewCoursePassing;
            }

            Signals.Get<MainMenuShowModuleSignal>().Dispatch(mainMenuModuleId);
        }

        /// <summary>
        /// Differs from FinishDefault: there is no exam-mode exit, no debriefing choice, no
        /// live-palpation disconnect and no parent teardown. The report is always the primary one
        /// with the olympiad flag and the olympiad user name.
        /// </summary>
        private async UniTask FinishOlympiad()
        {
            loading.Show(Core.Books.TextData.Get(210));
            
            View.Stage1Begin.CancelCurrentExecutedEvents();
            messageHintController.SkipCurrentAction(true);

            if (assets.patientController != null)
            {
                assets.patientController.ResetCTS();
            }
            View.SetCanvasStatus(false);
            _speaker.StopSpeaking();
            OnStartFinishScenario?.Invoke();

            ForceEndIncompleteSections();

            // The second tuple item is the level code that goes with the score into the olympiad
            // signal.
            var final = await _reportGenerator.Primary(this, true, OlympiadDataSyncService.GetUserName(_userNameProvider.UserName));
            var score = final.Item1;
            var levelCode = final.Item2;

            if (assets.patientController != null)
            {
                Destroy(assets.patientController.gameObject);
            }

            Signals.Get<UpdateStatisticsSignal>().Dispatch();
            // An olympiad result is sent only with a non-zero score and a level code.
            if (score != 0 && levelCode != null)
            {
                Signals.Get<OlympiadReportGenerateSignal>().Dispatch(SelectorData.id, score, levelCode);
            }

            DisposeAllControllers();

            await _sceneLoader.InitStartScene();

            var blackoutSignals = await _blackout.ShowAndGetHideTask();
            loading.Hide();
            blackoutSignals.FireOperation();
            OpenMainMenu();
            
            Signals.Get<StartClockSignal>().Dispatch();

            Unload();
        }

        /// <summary>
        /// Resets every sub-controller and UI window after a case. All calls share one try block,
        /// so an exception logs and skips every clean after the one that threw.
        /// </summary>
        private void DisposeAllControllers()
        {
            try
            {
                Signals.Get<ChangePlayerManagerCameraType>()
                    .Dispatch(ChangePlayerManagerCameraType.Type.Main);
                // Clean clears the hint, the last examination and the wall hint reference, and
                // sets IsLaunched to false, so IsRunning reports no case from here on.
                Clean();
                _correctnessIndicator.Kill();
                scrollHintController.StopAllCoroutines();

                assets.Reset();
                physicalExamController.Clean();
                checkTableController.Clean();
                complaintSelectorController.Clean();
                anamnesisDiseaseSelectorController.Clean();
                anamnesisLifeSelectorController.Clean();
                visualExamController.Clean();

                AbdPalpationController.Clean();
                diagnosisSelectorController.Clean();
                treatmentSelectorController.Clean();
                labSelectorController.Clean();
                instrumentalSelectorController.Clean();
                instrumentalResultsController.Clean();
                extendedTreatmentWindow.ResetWindow();
                ExtendedDiseaseWindow.ResetWindow();
                
                messageHintController.ResetPanelStatus();
                
                GetDataWindowUniversal_Left().ClearScrollBarPositions();
                GetDataWindowUniversal_Right().ClearScrollBarPositions();
            }
            catch (Exception ex)
            {
                Debug.LogError("[Finish] Unexpected exception. Check next logs..." + ex);
            }
        }
        
        /// <summary>
        /// In learning mode only, the buttons for any of the four checkups missing from the runtime
        /// data are deactivated. The weight scale is shown in every mode unless the case is in
        /// table mode.
        /// </summary>
        private void CheckExamsInStatus()
        {
            if (IsLearningMode)
            {
                List<string> examIndexes = new List<string>();
                examIndexes.Add(AuscultationCheckupId);
                examIndexes.Add(PalpationCheckupId);
                examIndexes.Add(PercussionCheckupId);
                examIndexes.Add(VisualInspectionCheckupId);

                List<string> indexNotInDict = new List<string>();

                foreach (var examIndex in examIndexes)
                {
                    if (!RuntimeData.CheckUpsById.ContainsKey(examIndex))
                    {
                        indexNotInDict.Add(examIndex);
                    }
                }

                View.DeactivateNotExistsExams(indexNotInDict);
            }

            View.SetWeightScaleStatus(!SelectorData.IsTableMode());
        }

        private async UniTask<Res<ScenarioRuntimeDataRaw>> LoadRuntimeData(Dictionary<string, string> bookPaths, string scenarioId, CancellationToken token = new CancellationToken())
        {
            // Without the DiagnosticRuntime entry in the books path config, an error is returned
            // and nothing is downloaded.
            if (!bookPaths.TryGetValue("DiagnosticRuntime", out var filesBookPath))
                return new Exception("'DiagnosticRuntime' key not found on remote path config.");

            // Scenario ids are zero-padded to 12 digits to form the file name; for example "42"
            // becomes "000000000042.json".
            var paddedScenarioId = scenarioId.PadLeft(12, '0');
            var url = Api.Files.Download.JsonFileUpdateConfig.ForDb($"{filesBookPath}/{paddedScenarioId}.json");

            return await _singleTextFileLoader.LoadObject<ScenarioRuntimeDataRaw>(url, token);
        }

        /// <summary>
        /// Root motion is enabled and transforms are not updated while the renderer is culled,
        /// which is Unity's CullUpdateTransforms behaviour. The shared animator controller is then
        /// assigned.
        /// </summary>
        private void LoadAnimator()
        {
            var animator = _model.GetComponent<Animator>();
            animator.applyRootMotion = true;
            animator.cullingMode =
                AnimatorCullingMode.CullUpdateTransforms;
            animator.runtimeAnimatorController = characterAnimatorController;
        }

        /// <summary>
        /// Applies the same animator setup as LoadAnimator to the parent model, which must be
        /// loaded first.
        /// </summary>
        private void LoadParentAnimator()
        {
            var animator = _parentModel.GetComponent<Animator>();
            animator.applyRootMotion = true;
            animator.cullingMode =
                AnimatorCullingMode.CullUpdateTransforms;
            animator.runtimeAnimatorController = characterAnimatorController;
        }

        /// <summary>
        /// Releases the patient model and clears case data so IsRunning-dependent code and
        /// formatting see no case.
        /// </summary>
        void Unload()
        {
            // The model is released through Addressables. The data fields are cleared before the
            // contact point check, so they are reset even when no manager exists.
            if (_model != null)
            {
                Addressables.ReleaseInstance(_model);
            }
            
            SelectorData = null;
            RuntimeData = null;
            CurrentScenarioModel = null;
         
            if (contactPointManager == null)
                return;

			Destroy(contactPointManager.gameObject);
			contactPointManager = null;
        }

        #endregion

        #region Format variables

        /// <summary>
        /// Overload that rewrites the caller's string in place with the current runtime data.
        /// </summary>
        public void FormatCaseVariables(ref string input)
        {
            input = FormatCaseVariables(input);
        }

        /// <summary>
        /// Uses the current RuntimeData, so once Unload has run the input comes back unchanged.
        /// </summary>
        private string FormatCaseVariables(string input)
        {
            return FormatCaseVariables(input, _userNameProvider, RuntimeData, DbRef);
        }

        /// <summary>
        /// Placeholders stay in place when the input is not correct or no patient is loaded; the
        /// doctor name falls back to the gender-based name when using the user's name is off or the
        /// name is not correct.
        /// </summary>
        public static string FormatCaseVariables(string input, IUserNameProvider userNameProvider, ScenarioRuntimeData runtimeData, DbRef dbRef)
        {
            if (!input.IsCorrect())
                return input;
            
            // The user's name is used only when USE_NAME_IN_DIALOG is 1. DOCTOR_GENDER defaults to
            // 0 when unset and picks the fallback doctor name.
            var doctorName = PlayerPrefs.GetInt("USE_NAME_IN_DIALOG", 0) == 1
                ? userNameProvider.UserName
                : null;
            
            if (runtimeData?.Patient == null)
                return input;

            var doctorGenderName = dbRef.GetDoctorName(PlayerPrefs.GetInt("DOCTOR_GENDER"));
            doctorName = !doctorName.IsCorrect()
                ? doctorGenderName
                : doctorName;

            var res = new Dictionary<string, string>()
            {
                { "<age translate=\"no\">", runtimeData.Patient.Age.ToString() },
                { "<patientName translate=\"no\">", runtimeData.Patient.FullName },
                { "<pulse translate=\"no\">", runtimeData.Vitals.Pulse },
                { "<breath translate=\"no\">", runtimeData.Vitals.Breath },
                { "<bp translate=\"no\">", runtimeData.Vitals.Pressure },
                { "<saturation translate=\"no\">", runtimeData.Vitals.Saturation },
                { "<temperature translate=\"no\">", runtimeData.Vitals.Temperature },
                { "<doctorName translate=\"no\">", doctorName }
            };
            
            // Only placeholders present in the input are replaced, each at every occurrence. For
            // example, "Age <age translate=\"no\">" with a patient aged 7 becomes "Age 7".
            foreach (var kv in res.Where(kv => input.Contains(kv.Key)))
            {
                input = input.Replace(kv.Key, kv.Value);
            }

            return input;
        }

        /// <summary>
        /// Removes vital-sign placeholders and cuts the text at the first '#'; for example "80
        /// &lt;pulse translate=\"no\"&gt;#bpm" becomes "80 ".
        /// </summary>
        public static string FormatVitalSignVariables(string val)
        {
            var res = val;
            var vitalSigns = new List<string>
            {
                "<pulse translate=\"no\">",
                "<breath translate=\"no\">",
                "<bp translate=\"no\">",
                "<saturation translate=\"no\">",
                "<temperature translate=\"no\">"
            };

            foreach (var indicator in vitalSigns)
            {
                if (res.Contains(indicator))
                {
                    res = res.Replace(indicator, "");
                }
            }

            // Text without a '#' is returned with only the placeholders removed. Otherwise
            // everything from the first '#' on is dropped.
            if (!res.Contains('#'))
                return res;

            res = res.Split('#')[0];
            return res;
        }
        
        /// <summary>
        /// Resets the per-case state that IsRunning and the hint UI depend on.
        /// DisposeAllControllers calls it.
        /// </summary>
        private void Clean()
        {
            ScenarioHintsController.ShowHint(string.Empty);
            ResetLastExamination();
            _wallHint = null;
            IsLaunched = false;
        }

        #endregion

        #region Clothes Paint

        /// <summary>
        /// Gives the patient or parent model random clothes colours. Each untextured material on
        /// the Top, Bottom and Shoes children gets a colour from that part's list, and Shoes uses
        /// the default list.
        /// </summary>
        private void PaintModelCloth(Transform model)
        {
            Color GetRandomColor(string cloth)
            {
                var colors = cloth switch
                {
                    "Top" => new List<string> {
                        "#A7BEBC",
                        "#262B29",
                        "#20BA71",
                        "#EA2F3E",
                        "#3D51D3",
                        "#16A3CA",
                        "#CA6516"
                    },
                    "Bottom" => new List<string> {
                        "#4A82B3",
                        "#937366",
                        "#373639",
                        "#A6A8B5",
                        "#434939",
                        "#7E5251",
                        "#A1A3A2",
                        "#1B474D",
                        "#6A6E5B"
                    },
                    _ => new List<string> {
                        "#32394D",
                        "#241F20",
                        "#9AB3BF",
                        "#282B50",
                        "#CBB4AC",
                        "#792B68",
                        "#9DA2EF",
                        "#853C40"
                    }
                };

                // The index is chosen before shuffling, so the colour is random from both the
                // index and the shuffle.
                var last = new System.Random().Next(0, colors.Count);
                colors = colors.OrderBy(_ => Guid.NewGuid()).ToList();
                // The chosen hex string is parsed into a Color.
                ColorUtility.TryParseHtmlString(colors[last], out var color);
                return color;
            }

            // Transform.Find searches only direct children, so each part must sit directly under
            // the model. A missing part is skipped.
            var topGo = model.Find("Top");
            var topRenderer = topGo?.GetComponent<SkinnedMeshRenderer>();
            if (topRenderer)
            {
                // Reading renderer.materials gives the renderer its own material instances, so
                // recolouring does not change shared materials.
                foreach (var t in topRenderer.materials)
                {
                    // Only untextured materials are recoloured.
                    if (t.mainTexture != null) continue;
                    t.color = GetRandomColor("Top");
                }
            }

            var bottomGo = model.Find("Bottom");
            var bottomRenderer = bottomGo?.GetComponent<SkinnedMeshRenderer>();
            if (bottomRenderer)
            {
                foreach (var t in bottomRenderer.materials)
                {
                    if (t.mainTexture != null) continue;
                    t.color = GetRandomColor("Bottom");
                }
            }

            var shoesGo = model.Find("Shoes");
            var shoesRenderer = shoesGo?.GetComponent<SkinnedMeshRenderer>();
            if (shoesRenderer)
            {
                foreach (var t in shoesRenderer.materials)
                {
                    if (t.mainTexture != null) continue;
                    t.color = GetRandomColor("Shoes");
                }
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Exposes the injected live-palpation controller to the instruments and views.
        /// </summary>
        public LivePalpController LivePalpController => _livePalpController;

        /// <summary>
        /// Set in Awake from the required ScenarioUIView. Most members below simply forward to it.
        /// </summary>
        public ScenarioUIView View { get; private set; }

        public ScenarioUI.Components.FullScreenTable.FullScreenTable GetTable()
        {
            return View.table;
        }

        public ScenarioUI.Components.FullScreenTable.InstrumentalScreenTable
            GetInstrumentalScreenTable()
        {
            return View.instrumentalScreenTable;
        }

        public void ShowHistoryB()
        {
            View.ShowHistoryB();
        }

        public bool IsBlocked => View.IsBlocked;

        public ScenarioUI.Components.PanelOnlyButtons.PanelButtons GetPanelButtons_Left()
        {
            return View.panelButtons_Left;
        }

        public void RevealTemperatureIndicator(string text)
        {
            View.RevealTemperatureIndicator(text);
        }

        public void RevealPressureIndicator(string text)
        {
            View.RevealPressureIndicator(text);
        }

        public void RevealHeartRateIndicator()
        {
            View.RevealHeartRateIndicator();
        }

        public void RevealspO2Indicator()
        {
            View.RevealspO2Indicator();
        }

        public void RevealbreathIndicator()
        {
            View.RevealbreathIndicator();
        }

        public void HideHistoryB()
        {
            View.HideHistoryB();
        }

        public void ResetPhysicalExamSubscribers()
        {
            View.ResetPhysicalExamSubscribers();
        }

        public ScenarioUI.Components.DataWindowUniversal.DataWindowUniversal
            GetDataWindowUniversal_Right()
        {
            return View.dataWindowUniversal_Right;
        }

        public ScenarioUI.Components.DataWindowUniversal.DataWindowUniversal
            GetDataWindowUniversal_Left()
        {
            return View.dataWindowUniversal_Left;
        }

        public ScenarioUI.Components.DataWindowUniversal.SystemsWindow GetSystemsWindow()
        {
            return View.systemsWindow;
        }

        public ScenarioUI.Components.IpadUniversal.IpadUniversal GetIPadUniversal()
        {
            return View.iPadUniversalWindow;
        }

        public void LockUI()
        {
            View.LockUI();
        }

        /// <summary>
        /// Unlocks the scenario UI. By default the previous examination button is marked again.
        /// </summary>
        public void UnlockUI(bool markPreviousExamination = true)
        {
            View.UnlockUI(markPreviousExamination);
        }

        public List<InstrumentButton> GetAllInstrumentButtons()
        {
            return View.GetAllInstrumentButtons();
        }

        public List<ScenarioInstrument> GetAllInstruments()
        {
            return View.GetAllInstruments();
        }

        public void SetLastBtnExamStatus(bool status)
        {
            View.SetLastBtnExamStatus(status);
        }

        public Sprite ButtonChosenSprite => View.ButtonChosenSprite;
        /// <summary>
        /// Set at each launch from the launch arguments. Finish uses it to choose the olympiad
        /// path, ProcessLanguagePackage to skip the LLM check, and OpenMainMenu to choose the
        /// module.
        /// </summary>
        public bool IsCurrentScenarioWasLaunchedInOlympiadMode { get; private set; }

        /// <summary>
        /// Cancels the current token source before replacing it, so work bound to the old token
        /// stops.
        /// </summary>
        private void ResetCTS()
        {
            // The source is created when the field is initialised, so it is never null here.
            // Cancelling first stops anything still waiting on the old token.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
        }

        #endregion
    }
}
