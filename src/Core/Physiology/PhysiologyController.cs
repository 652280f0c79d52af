/*
 * Runs a physiology training case on the Pulse engine. Launch downloads the language-specific data
 * files, builds the action catalogue, the grader and the data-request columns, and loads the
 * patient state and the timed scenario items; only then does it set _running so Update starts
 * advancing the engine. Each frame UpdatePulseEngine turns scaled real time into fixed 0.02 s
 * engine steps, fills a per-frame table for the view and a rolling table for the grader, fires
 * scenario items that have come due, and feeds the death watcher. User actions arrive through
 * OnActionRequest, where they are graded, may queue spoken hints, and are sent to the engine.
 * Finish is reached from the close confirmation or from a detected death; it stops speech, tears
 * down the engine and model, and either returns to the scenario detail screen or records
 * statistics and opens the report and debriefing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Common;
using Core.Api.Files.Download;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Core.Pulse.Wrap;
using Pulse;
using Pulse.CDM;
using Pulse.Unity;
using Core.Physiology.Internal;
using Core.Physiology.Internal.Models.Action;
using Core.Physiology.Internal.Models.DataRequest;
using Core.Physiology.Internal.Models.Questions;
using Core.Physiology.Internal.Models.Report;
using Core.Physiology.Internal.Models.Scenario;
using Core.Physiology.Internal.Grading;
using Core.Physiology.Internal.Report;
using Core.Selector;
using Core.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Supyrb;
using Core.Signals;
using Zenject;
using Debug = UnityEngine.Debug;
using Res = Core.Common.Res;
using Core.Blackout;
using Core.ReportViewer;
using Core.Books;
using Core.Books.V2;
using Core.CorrectnessIndicator;
using Core.Debriefing;
using Core.Miscellaneous;
using Core.PF;
using Core.ScenarioSelector;
using Core.Statistics;

namespace Core.Physiology
{
    public partial class PhysiologyController : ScenarioControllerBase
    {
        [Inject] private IBlackout _blackout;
        [Inject] private ICorrectnessIndicator _correctnessIndicator;
        [Inject] private readonly Common.Language _language;
        [Inject] private SpeechKit.Speaker _speaker;
        [Inject] private StatisticsManager _statisticsManager;
        [Inject] private PlayfabService _playfab;
        [Inject] private ReportController _reportController;
        [Inject] private IScenarioSelectorController _scenarioSelectorController;
        [Inject] private DebriefingController _debriefingController;
        [Inject] private IFileOpener _fileOpener;

        [SerializeField] private ScrollHintController scrollHint;
        [SerializeField] private RuntimeAnimatorController characterAnimatorController;
        /// <summary>
        /// True while the item SpeakCycle took last was a briefing; StopSpeakerBriefing and the
        /// clock shown in the scroll hint depend on it.
        /// </summary>
        private bool _lastSpeakerTextWasBriefing = false;
        /// <summary>
        /// Owns the running SpeakCycle chain; Launch cancels any earlier chain before starting a
        /// new one, and Finish cancels it.
        /// </summary>
        private CancellationTokenSource _speakCycleCts;

        private GameObject _model;
        /// <summary>
        /// Texts waiting to be spoken, in arrival order, each flagged as a briefing or a hint.
        /// UpdatePulseEngine, OnActionRequest and SpeakHintInLearningModeWithDelay fill it,
        /// SpeakCycle drains it one item at a time, and Finish clears it.
        /// </summary>
        private readonly Queue<(bool isBriefing, string text)> _speakerQueue = new Queue<(bool isBriefing, string text)>();
        private PhysiologyView _view;
        private ScenarioSelectorData _currentScenario;

        /// <summary>
        /// Timed scenario items that have not fired yet; UpdatePulseEngine removes an item once its
        /// Time is at or before the simulated time.
        /// </summary>
        private readonly List<ScenarioItemModel> _scenarioItems = new List<ScenarioItemModel>();
        private readonly DeathWatcher _deathWatcher = new DeathWatcher();

        private bool _running;
        /// <summary>
        /// Holds only the samples from the latest frame that advanced the engine, because
        /// UpdatePulseEngine clears it before stepping; the view receives this object at launch.
        /// </summary>
        private PulseData _pulseData;
        /// <summary>
        /// Rolling window of the most recent samples, trimmed to 440 rows; it is passed to the
        /// grader with each user action.
        /// </summary>
        private PulseData _snapshotPulseData;
        private PulseUnityEngine _engine;
        /// <summary>
        /// Accumulated real time scaled by _simulationSpeed; the engine is stepped until _pulseTime
        /// catches up with it.
        /// </summary>
        private double _startTime;
        /// <summary>
        /// Simulated time in seconds that the engine has reached; it is used for grading
        /// timestamps, history entries and due scenario items.
        /// </summary>
        private double _pulseTime;
        private double[] _dataValues;
        private float _simulationSpeed;
        private Grader _grader;
        private DateTime _launchTime;
        private ScenarioSelectorData _scenario;
        private CaseMode _caseMode;
        /// <summary>
        /// Column indexes into the pulled data row, or -1 when the base data requests lack that
        /// property; set in InitPulseEngine.
        /// </summary>
        private int _sysDataRequestIndex;
        private int _osDataRequestIndex;
        private int _rrDataRequestIndex;
        /// <summary>
        /// Compared with the systolic column: a value below 75 closes the eyelids and masks the
        /// saturation column.
        /// </summary>
        private const double SysThreshold = 75d;
        private const double RrThreshold = 25d;

        /// <summary>
        /// The Action handed to subscribers closes the case with debriefing through TriggerClose.
        /// </summary>
        public delegate void LaunchDelegate(Action onClose, string scenarioName);
        public event LaunchDelegate OnLaunch;
        public delegate void CloseDelegate(bool isWithDebriefing, bool fromUI);
        /// <summary>
        /// When anything subscribes, TriggerClose passes the close request to it and skips its own
        /// confirmation dialog.
        /// </summary>
        public event CloseDelegate OnCloseOverriden;
        public event Action OnFinish;

        private PatientController _patientController;

        /// <summary>
        /// Registers this controller with the scenario selector and wires the scene components
        /// before any case is launched.
        /// </summary>
        private void Awake()
        {
            _scenarioSelectorController.AddScenarioController(this);
            // A death detected during engine steps ends the case with debriefing.
            _deathWatcher.Died += () => Finish(true).Forget();

            _view = GetComponent<PhysiologyView>();
            _view.Init(this);
            // The patient controller exists only while a case runs, hence the null-conditional
            // call.
            GetComponent<VSMViewController>().OnEnabled += () => _patientController?.OnMonitorEnabled();
            GetComponent<SingleActionPanelViewController>().OnActionRequest += OnActionRequest;
        }

        /// <summary>
        /// Returns a failed status on the first load or initialization error and a status with no
        /// error type when the user cancels; _running is set only after the engine, grader and
        /// patient are ready, so Update does nothing during loading.
        /// </summary>
        public override async UniTask<ICaseLoadStatus> Launch(ScenarioSelectorData scenario, CaseMode launchingMode, ArrayList args)
        {
            Debug.Log($"[Launcher] Started Physiology scenario -> ID: {scenario.id} Name: {scenario.name}.");
            ShowLoadingLogSignal.Send("Loading");
            ShowLoadingLogSignal.Send("Preparing graphics");

            // The location and model are loaded with a fade before any data file is fetched.
            IModelLoadStatus loadStatus = await LoadSceneAndModel(scenario.GetLocationKey(), scenario.GetModelKey(), useFade: true);
            if (loadStatus is FailedLoadStatus failedLoadStatus)
            {
                return failedLoadStatus;
            }

            _model = (loadStatus as SuccessModelLoadStatus).Model;

            var cts = new CancellationTokenSource();
            try
            {
                loading.SetTitle(TextData.Get(8));
                // Cancelling makes a pending LoadDataFile throw OperationCanceledException, which
                // is caught below.
                loading.SetCancelButton(() => cts.Cancel());

                ShowLoadingLogSignal.Send("Preparing data");
                loading.SetTitle(TextData.Get(253));

                // The two base files are shared by every scenario; the remaining files carry the
                // scenario's territory id in their names.
                var actionsBase = await LoadDataFile("BaseActionModels", cts.Token);
                if (actionsBase.IsErr(out var exception, out var baseActions)) return new FailedLoadStatus($"{exception}", FailedLoadStatus.ErrorType.Message);
                var dataRequestsBase = await LoadDataFile("DataRequestModels", cts.Token);
                if (dataRequestsBase.IsErr(out exception, out var baseDataRequests)) return new FailedLoadStatus($"{exception}", FailedLoadStatus.ErrorType.Message);

                var actionsDataResult = await LoadDataFile($"actions{scenario.TerritoryId.Unwrap()}", cts.Token);
                if (actionsDataResult.IsErr(out exception, out var actionsData)) return new FailedLoadStatus($"{exception}", FailedLoadStatus.ErrorType.Message);
                var stateDataResult = await LoadDataFile($"state{scenario.TerritoryId.Unwrap()}", cts.Token);
                if (stateDataResult.IsErr(out exception, out var stateData)) return new FailedLoadStatus($"{exception}", FailedLoadStatus.ErrorType.Message);
                var scenarioDataResult = await LoadDataFile($"scenario{scenario.TerritoryId.Unwrap()}", cts.Token);
                if (scenarioDataResult.IsErr(out exception, out var scenarioData)) return new FailedLoadStatus($"{exception}", FailedLoadStatus.ErrorType.Message);

                loading.SetTitle(TextData.Get(254));

                var gradingResult = await LoadDataFile($"grade{scenario.TerritoryId.Unwrap()}", cts.Token);
                if (gradingResult.IsErr(out exception, out var gradingData)) return new FailedLoadStatus($"{exception}", FailedLoadStatus.ErrorType.Message);

                Res<string> questionsDataResult = await LoadDataFile($"questions{scenario.TerritoryId.Unwrap()}", cts.Token);
                if (questionsDataResult.IsErr(out exception, out var questionsData)) return new FailedLoadStatus($"{exception}", FailedLoadStatus.ErrorType.Message);

                // Learning mode is passed on so the death watcher can be reset for it.
                if (InitPulseEngine(launchingMode == CaseMode.Learning, actionsData, stateData, scenarioData, gradingData, questionsData, baseActions, baseDataRequests).IsErr(out exception))
                    return new FailedLoadStatus($"{exception}", FailedLoadStatus.ErrorType.Message);
                // Must run after InitPulseEngine and after _model is set, because it attaches the
                // patient controller to the loaded model.
                InitController(scenario);

                _scenario = scenario;
                _caseMode = launchingMode;
                _running = true;

                // Cancel any speak loop left over from an earlier launch before starting a fresh
                // one on a new token.
                _speakCycleCts?.Cancel();
                _speakCycleCts = new CancellationTokenSource();
                SpeakCycle(_speakCycleCts.Token).Forget();

                // Awaits the blackout and fires its hide operation at once, so the screen is
                // revealed as soon as setup ends.
                var blackoutSignal = await _blackout.ShowAndGetHideTask(0f, 0f);
                blackoutSignal.FireOperation();

                SpeakHintInLearningModeWithDelay().Forget();

                // Subscribers get a callback that closes with debriefing and without the UI flag.
                OnLaunch?.Invoke(() => TriggerClose(true, false), _scenario.name);

                // Statistics and reports use this wall-clock start.
                _launchTime = DateTime.Now;
                
                Supyrb.Signals.Get<StartTimerSignal>().Dispatch();
                
                CaseCache.AddCachedScenario(scenario.id, _language.CurrentLanguage, true);

                return new SuccessCaseLoadStatus();
            }
            catch (OperationCanceledException)
            {
                // When user press cancel we don't want any red exception window
                return new FailedLoadStatus("", FailedLoadStatus.ErrorType.None);
            }
        }

        /// <summary>
        /// Fire-and-forget: in learning mode only, waits one second and then queues the hint of the
        /// first grading step not yet completed, if any.
        /// </summary>
        private async UniTaskVoid SpeakHintInLearningModeWithDelay()
        {
            if (_caseMode != CaseMode.Learning)
            {
                return;
            }

            await UniTask.Delay(TimeSpan.FromSeconds(1f));
            
            if (!_grader.GetFirstIncompleteGradingModel().IsSome(out var hint))
            {
                return;
            }

            _speakerQueue.Enqueue((false, hint.Hint));
        }

        /// <summary>
        /// Expects a scene object named LayDownPoint; GameObject.Find returns null without one, and
        /// reading its transform then throws.
        /// </summary>
        private void InitController(ScenarioSelectorData scenario)
        {
            _currentScenario = scenario;

            var layDownPoint = GameObject.Find("LayDownPoint").transform;

            _patientController = _model.AddComponent<PatientController>().Init(layDownPoint, characterAnimatorController);
            Supyrb.Signals.Get<ChangePlayerManagerCameraType>().Dispatch(ChangePlayerManagerCameraType.Type.Full);

            Supyrb.Signals.Get<PatientLayDownSignal>().Dispatch(true);

            Supyrb.Signals.Get<SetOrbitCameraRotationToLayDownPointSignal>().Dispatch(layDownPoint.eulerAngles);

            Supyrb.Signals.Get<SetOrbitCameraLimitSignal>().Dispatch(SetOrbitCameraLimitSignal.Limit.Physiology, layDownPoint);
        }

        /// <summary>
        /// Builds everything the running case needs from the downloaded JSON texts and returns the
        /// first error it meets; any exception thrown inside is also turned into an error result.
        /// </summary>
        private Res InitPulseEngine(bool learningMode, string actionsData, string stateData, string scenarioData, string gradingData, string questionsData, string baseActionModelsJson, string baseDataRequestModelsJson)
        {
            try
            {
                var scenarioActions = JsonConvert.DeserializeObject<ScenarioActions>(actionsData);
                
                if (QuestionModel.FromJson(questionsData).IsErr(out var exception, out var questions)) return exception;

                if (ComplexActionModel.FromJson(baseActionModelsJson).IsErr(out exception, out var actions)) return exception;

                //Add custom(scenario related) actions and remove (duplicated) base actions
                IEnumerable<string> customActionsIds = scenarioActions.CustomActions.Select(a => a.Id);
                // A custom action whose Id matches a base action replaces it, so each Id appears
                // at most once in the catalogue.
                actions.RemoveAll(a => customActionsIds.Contains(a.Id));
                actions.AddRange(scenarioActions.CustomActions);

                foreach (var action in actions)
                {
                    if (action.Id == "SupplementalOxygen")
                    {
                        // The volume parameter is removed from the SupplementalOxygen action
                        // before its selectables are reset.
                        var supplementalOxytgenparam = action.Parameters.FirstOrDefault(p => p.GetId() == "SESupplementalOxygen.Volume");
                        if (supplementalOxytgenparam != null)
                        {
                            action.Parameters.Remove(supplementalOxytgenparam);
                        }
                    }
                    
                    action.ResetSelectables();
                    
                    // Each action must convert to an immutable model and then to engine actions;
                    // the first failure stops initialization, so bad data is caught before the
                    // case starts.
                    if (action.ToImmut().IsErr(out exception, out var immutAction)) return exception;
                    if (ComplexActionModelConverter.ToSeAction(immutAction).IsErr(out exception)) return exception;
                }

                // The player's panel offers the catalogue actions whose Ids the scenario lists as
                // base actions, followed by the scenario's custom actions.
                var playerActions = actions
                    .Where(a => scenarioActions.BaseActions.Contains(a.Id))
                    .Concat(scenarioActions.CustomActions)
                    .ToList();
                GetComponent<ActionsPanelViewController>().Launch(playerActions);

                if (Grader.New(gradingData, actions, questions).IsErr(out exception, out _grader)) return exception;

                if (DataRequestModel.FromJson(baseDataRequestModelsJson).IsErr(out exception, out var dataRequestModels)) return exception;

                var dataRequests = new List<SEDataRequest>();

                // Reset to -1 so a property missing from this launch's requests cannot keep an
                // index from an earlier case.
                _sysDataRequestIndex = -1;
                _osDataRequestIndex = -1;
                _rrDataRequestIndex = -1;

                // Pairs each data request model with its position; for example, if
                // OxygenSaturation is the fourth model (i = 3), its values land in column 4.
                foreach (var (d, i) in dataRequestModels.Select((d, i) => (d, i)))
                {
                    if (d.ExtractSEDataRequest().IsErr(out exception, out var seDataRequest)) return exception;

                    // add 1 to all indexes, because 0 index is reserved for time
                    if (d.RequestType == "Physiology" && d.Property == "SystolicArterialPressure")
                        _sysDataRequestIndex = i + 1;
                    if (d.RequestType == "Physiology" && d.Property == "OxygenSaturation")
                        _osDataRequestIndex = i + 1;
                    if (d.RequestType == "Physiology" && d.Property == "RespirationRate")
                        _rrDataRequestIndex = i + 1;

                    dataRequests.Add(seDataRequest);
                }

                _simulationSpeed = 1f;

                // Both clocks start at zero, so the first frame starts stepping from simulated
                // time 0.
                _startTime = _pulseTime = 0f;
                _pulseData = ScriptableObject.CreateInstance<PulseData>();
                _snapshotPulseData = ScriptableObject.CreateInstance<PulseData>();
                _pulseData.fields = new StringList();
                // Column 0 is the time column, which matches the one-based indexes computed above.
                _pulseData.fields.Add("Simulation Time(s)");
                _snapshotPulseData.fields = new StringList();
                _snapshotPulseData.fields.Add("Simulation Time(s)");

                foreach (SEDataRequest d in dataRequests)
                {
                    // Each column is named after its request, with every "/" replaced by the
                    // division-slash character "∕".
                    _pulseData.fields.Add(d.ToString().Replace("/", "∕"));
                    _snapshotPulseData.fields.Add(d.ToString().Replace("/", "∕"));
                }

                _pulseData.timeStampList = new DoubleList();
                _pulseData.valuesTable = new List<DoubleList>();

                _snapshotPulseData.timeStampList = new DoubleList();
                _snapshotPulseData.valuesTable = new List<DoubleList>();
                
                // One value list per field, so valuesTable[a] lines up with the pulled data value
                // at index a.
                for (int i = 0; i < _pulseData.fields.Count; ++i)
                {
                    _pulseData.valuesTable.Add(new DoubleList());
                    _snapshotPulseData.valuesTable.Add(new DoubleList());
                }

                _view.ScenarioLaunch(_pulseData, dataRequestModels, questions);

                // Cleared before LaunchScenario appends, so items from an earlier case cannot fire
                // in this one.
                _scenarioItems.Clear();

                var scenarioLoadResult = LaunchScenario(stateData, scenarioData, dataRequests);
                if (scenarioLoadResult.IsErr(out exception))
                {
                    // Undoes the ScenarioLaunch call on the view when the engine or scenario fails
                    // to load.
                    _view.ScenarioFinish();
                    return scenarioLoadResult;
                }

                // The death watcher is reset for the mode and registered as the engine's event
                // handler only once the engine loaded.
                _deathWatcher.Reset(learningMode);
                _engine.SetEventHandler(_deathWatcher);

                return Res.Ok();
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Creates a whole-body adult engine and deserializes the JSON patient state into it; the
        /// data request manager decides which values PullData returns.
        /// </summary>
        private Res LaunchState(string stateData, List<SEDataRequest> dataRequests)
        {
            _engine = new PulseUnityEngine(eModelType.HumanAdultWholeBody, "./");
            _engine.SetLogListener(new PulseLogListener());

            var dataRequestManager = new SEDataRequestManager(dataRequests);
            if (_engine.SerializeFromString(stateData, dataRequestManager, eSerializationFormat.JSON))
            {
                return Res.Ok();
            }

            return Res.Err("Unable to load state data");
        }

        /// <summary>
        /// Loads the state, then parses the timed scenario items and checks that every action
        /// converts to engine actions before any item is queued.
        /// </summary>
        private Res LaunchScenario(string stateData, string scenarioData, List<SEDataRequest> dataRequests)
        {
            _engine = new PulseUnityEngine(eModelType.HumanAdultWholeBody, "./");
            _engine.SetLogListener(new PulseLogListener());
            
            if(LaunchState(stateData, dataRequests).IsErr(out var exception))
            {
                return exception;
            }

            try
            {
                List<ScenarioItemModel> scenarioModels = JsonConvert.DeserializeObject<List<ScenarioItemModel>>(scenarioData);
                foreach (ScenarioItemModel scenario in scenarioModels)
                {
                    foreach (var action in scenario.Actions)
                    {
                        if (ComplexActionModelConverter.ToSeAction(action).IsErr(out exception)) return exception;
                    }
                }

                // The items stay queued here; UpdatePulseEngine applies them once simulated time
                // reaches each item's Time.
                _scenarioItems.AddRange(scenarioModels);
            }
            catch (Exception e)
            {
                return e;
            }

            return Res.Ok();
        }

        /// <summary>
        /// Handles an action chosen in the single-action panel: animate, grade, give spoken and
        /// visual feedback, then apply it to the engine and log it in the disease history.
        /// </summary>
        private void OnActionRequest(ImmutComplexActionModel actionModel)
        {
            _patientController?.OnAction(actionModel, _blackout).Forget();

            // The grader sees the rolling snapshot window and the data requests last active in the
            // view, both taken at the current simulated time.
            var res = _grader.RegisterUserAction(actionModel, _snapshotPulseData, _pulseTime, _view.LastActiveDataRequests);
            if (res.IsErr(out var exception, out var reportUserAction))
            {
                Debug.LogError(exception); 
                return;
            }

            switch (_caseMode)
            {
                case CaseMode.Learning:
                    // Learning: a wrong action speaks that grading step's own hint; otherwise the
                    // hint for the next incomplete step is spoken.
                    if (reportUserAction.Error())
                    {
                        _speakerQueue.Enqueue((false, reportUserAction.GradingModel.Hint));
                    }
                    else
                    {
                        if (_grader.GetFirstIncompleteGradingModel().IsSome(out var hint))
                        {
                            _speakerQueue.Enqueue((false, hint.Hint));
                        }
                    }
                    break;
                case CaseMode.Exam:
                    // Exam: an action the grader cannot place queues the next incomplete step's
                    // hint, and a wrong action queues its own hint, so both can be spoken one
                    // after the other.
                    if (!reportUserAction.Gradable)
                    {
                        if (_grader.GetFirstIncompleteGradingModel().IsSome(out var hint))
                        {
                            _speakerQueue.Enqueue((false, hint.Hint));
                        }
                    }
                    
                    if (reportUserAction.Error())
                    {
                        _speakerQueue.Enqueue((false, reportUserAction.GradingModel.Hint));
                    }
                    break;
                case CaseMode.Listening:
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            // Outside listening mode an action the grader cannot place also shows as incorrect.
            if (_caseMode != CaseMode.Listening)
            {
                if (reportUserAction.Gradable)
                {
                    if (reportUserAction.Error())
                    {
                        _correctnessIndicator.Incorrect().Forget();
                    }
                    else
                    {
                        _correctnessIndicator.Correct().Forget();
                    }
                }
                else
                {
                    _correctnessIndicator.Incorrect().Forget();
                }
            }

            if (ComplexActionModelConverter.ToSeAction(actionModel).IsErr(out exception, out var seActions))
            {
                Debug.LogError(exception);
                return;
            }

            // The death watcher is told about each user action once the action converts to engine
            // actions.
            _deathWatcher.UserAction();

            foreach (var seAction in seActions)
            {
                // A missing engine counts as a rejected action, so nothing reaches the history.
                var actionProcessingResult = _engine?.ProcessAction(seAction) ?? false;

                if (!actionProcessingResult) continue;

                _view.AddToDiseaseHistory("\n<b>" + actionModel.Name + "</b>");
                // One history entry is written for each engine action accepted; for example,
                // simulated time 125.4 s is shown as 00:02:05.
                var text = TextData.Get(163) + $": {TimeSpan.FromSeconds(_pulseTime):hh\\:mm\\:ss}";
                // Empty lines are dropped from the parameter description before the time line is
                // appended.
                var newLines = actionModel.ParametersDescriptionPretty().Split("\n", StringSplitOptions.RemoveEmptyEntries);
                var toWrite = string.Join("\n", newLines) + Environment.NewLine + text;
                _view.AddToDiseaseHistory(toWrite);
            }
        }

        /// <summary>
        /// Steps the engine only between a successful launch and Finish.
        /// </summary>
        private void Update()
        {
            if (!_running) return;
            
            UpdatePulseEngine();
        }

        /// <summary>
        /// Waits each frame while the queue is empty, then speaks one item and starts itself again,
        /// so items are spoken strictly one after another in queue order; cancelling the token ends
        /// the chain.
        /// </summary>
        private async UniTaskVoid SpeakCycle(CancellationToken cancellationToken)
        {
            DateTime lastTime = DateTime.Now;
            await UniTask.WaitWhile(() =>
            {
                // After a briefing the scroll hint shows the simulated clock instead of the text,
                // refreshed at most once per real second.
                if (_lastSpeakerTextWasBriefing)
                {
                    if ((DateTime.Now - lastTime).TotalSeconds > 1)
                    {
                        scrollHint.SetText(String.Format("{0:hh\\:mm\\:ss}", TimeSpan.FromSeconds(_pulseTime)));
                        lastTime = DateTime.Now;
                    }
                }

                return _speakerQueue.Count == 0;
            }, cancellationToken: cancellationToken);
            var tuple = _speakerQueue.Dequeue();

            var isBriefing = tuple.isBriefing;
            var text = tuple.text;
                
            _lastSpeakerTextWasBriefing = isBriefing;
            
            // Briefings are also logged into the disease history under a heading; hints are only
            // spoken and shown.
            if (isBriefing)
            {
                _view.AddToDiseaseHistory("\n<b>" + TextData.Get(449) + "</b>");
                _view.AddToDiseaseHistory(text);
            }
            _speaker.SetCharacterTypeGender(SpeechKit.CharacterType.NPC4);
            _speaker.PreloadAndSpeak(text, SpeechKit.CharacterType.NPC4, null, cancellationToken).Forget();

            scrollHint.SetText(text);

            await UniTask.WaitWhile(() => _speaker.IsSpeaking, cancellationToken: cancellationToken);

            // The next call begins waiting on the queue again with the same token.
            SpeakCycle(cancellationToken).Forget();
        }
        
        /// <summary>
        /// Stops speech only when the current or last spoken item was a briefing, so hints are
        /// never cut off here.
        /// </summary>
        public void StopSpeakerBriefing()
        {
            if (_lastSpeakerTextWasBriefing)
            {
                if (_speaker.IsSpeaking)
                {
                    _speaker.StopSpeaking();
                }
            }
        }
        
        /// <summary>
        /// Turns scaled real time into whole 0.02 s engine steps; for example, with deltaTime 0.05
        /// and speed 1 the gap is 0.05, two steps run, and the remaining 0.01 s carries over to the
        /// next frame.
        /// </summary>
        private void UpdatePulseEngine()
        {
            if (_pulseData == null) return;
            if (_engine == null) return;

            const double timeStep_s = 0.02;
            _startTime += Time.deltaTime * _simulationSpeed;
            double timeDifference = _startTime - _pulseTime;
            // Less than one step behind: nothing happens this frame, and the per-frame table keeps
            // its previous values.
            if (timeDifference < timeStep_s) return;

            // The per-frame table is cleared so that after this frame it holds only this frame's
            // samples.
            if (!_pulseData.timeStampList.IsEmpty())
            {
                _pulseData.timeStampList.Clear();

                foreach (var d in _pulseData.valuesTable)
                {
                    d.Clear();
                }
            }

            if (!_snapshotPulseData.timeStampList.IsEmpty())
            {
                // Trims the snapshot to its newest 440 rows, about 8.8 s of simulated time at 0.02
                // s per step; for example, with 450 rows the 10 oldest are removed from the
                // timestamps and from every column.
                var toRemove = _snapshotPulseData.timeStampList.Count - 440 * 1;
                if (toRemove > 0)
                {
                    _snapshotPulseData.timeStampList.list.RemoveRange(0, toRemove);

                    foreach (var d in _snapshotPulseData.valuesTable)
                    {
                        d.list.RemoveRange(0, toRemove);
                    }
                }
            }

            int steps = (int)Math.Floor(timeDifference / timeStep_s);
            for (int i = 0; i < steps; ++i)
            {
                _pulseTime += timeStep_s;
                // Only steps the engine accepts add a row, but simulated time advances whether the
                // step succeeds or not.
                if (_engine.AdvanceTime_s(timeStep_s))
                {
                    _pulseData.timeStampList.Add(_pulseTime);
                    _snapshotPulseData.timeStampList.Add(_pulseTime);
                    _dataValues = _engine.PullData();

                    // Both checks are skipped when the column is missing (-1); eyelids open or
                    // close on the systolic value against its threshold.
                    bool lowO2 = _sysDataRequestIndex != -1 && _dataValues[_sysDataRequestIndex] < SysThreshold;
                    bool highRr = _rrDataRequestIndex != -1 && _dataValues[_rrDataRequestIndex] > RrThreshold;
                    ControlEyelids(open: !lowO2);

                    for (int a = 0; a < _dataValues.Length; ++a)
                    {
                        float val;
                        // While the systolic value is under its threshold, the saturation column
                        // is written as -1000 rather than the pulled value.
                        if (a == _osDataRequestIndex && lowO2)
                            val = -1000;
                        else
                            val = (float)_dataValues[a];
                        
                        _pulseData.valuesTable[a].Add(val);
                        _snapshotPulseData.valuesTable[a].Add(val);
                    }
                }
            }
                    
            int left = _scenarioItems.Count;
            for (int i = 0; i < left; ++i)
            {
                ScenarioItemModel scenario = _scenarioItems[i];

                // A due item is removed from the queue, its engine actions are applied (failures
                // are only logged), and its briefing, if any, is queued for speech.
                if (scenario.Time <= _pulseTime)
                {
                    // discard
                    _scenarioItems.RemoveAt(i);
                    --left;

                    foreach (var action in scenario.Actions)
                    {
                        if (ComplexActionModelConverter.ToSeAction(action).IsErr(out var exception, out var seActions))
                        {
                            Debug.LogError(exception);
                            continue;
                        }
                        
                        foreach (SEAction seAction in seActions)
                        {
                            if (!_engine.ProcessAction(seAction))
                            {
                                Debug.LogError($"[PulsePhysiologyEngine] Could not process action {seAction.GetType()}");
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(scenario.Briefing))
                    {
                        _speakerQueue.Enqueue((true, scenario.Briefing));
                    }
                }
            }

            // The death watcher gets the latest values of columns 0, 2 and 9 of the per-frame
            // table.
            _deathWatcher.Update(_pulseData.valuesTable[0].list.Last(), 
                _pulseData.valuesTable[2].list.Last(),
                _pulseData.valuesTable[9].list.Last());
        }

        private CancellationTokenSource _eyelidCts;
        /// <summary>
        /// Starts false, so the first call with open set to true also opens the eyelids; cleanup
        /// sets it back to true.
        /// </summary>
        private bool _lastEyelidState;

        /// <summary>
        /// Acts only when the wanted state changes; a change cancels any pending change, so a state
        /// has to hold for one second before the eyelids follow it.
        /// </summary>
        private void ControlEyelids(bool open)
        {
            if (_lastEyelidState == open) return;

            _lastEyelidState = open;

            _eyelidCts?.Cancel();
            _eyelidCts = null;
            _eyelidCts = new CancellationTokenSource();
            ControlEyelidsDelayed(open, _eyelidCts.Token).Forget();
        }

        private async UniTaskVoid ControlEyelidsDelayed(bool open, CancellationToken cancellationToken)
        {
            // Cancelling during the delay stops SetupEyelids from being called.
            await UniTask.Delay(TimeSpan.FromSeconds(1f), cancellationToken: cancellationToken);
            _patientController?.SetupEyelids(open, cancellationToken);
        }

        /// <summary>
        /// Without an override, shows a confirmation whose text depends on isWithDebriefing and
        /// calls Finish only when the user accepts.
        /// </summary>
        public void TriggerClose(bool isWithDebriefing, bool fromUI)
        {
            if (OnCloseOverriden != null)
            {
                OnCloseOverriden?.Invoke(isWithDebriefing, fromUI);
                return;
            }
            
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(TextData.Get(isWithDebriefing ? 227 : 387),
                () => Finish(isWithDebriefing).Forget()));
        }

        /// <summary>
        /// The _running guard makes repeat calls return at once, for example a death detected after
        /// the user already closed the case.
        /// </summary>
        public override async UniTask Finish(bool isWithDebriefing, string critical = null, CancellationToken token = default)
        {
            if (!_running) return;
            
            Supyrb.Signals.Get<CaseControllerFinishedSignal>().Dispatch();

            OnFinish?.Invoke();

            // Speech is stopped and the queue cleared first, so nothing queued earlier is spoken
            // after the case ends.
            _speakerQueue.Clear();
            _speaker.StopSpeaking();
            _speakCycleCts.Cancel();
            _speakCycleCts = null;
            
            Debug.Log("[PhysiologyController] Started finish for ID: " + _currentScenario.id);
            try
            {
                Debug.Log("[PhysiologyController] Set session data");

                _blackout.Reset();
                loading.Show(TextData.Get(210));

                Debug.Log("[PhysiologyController] Get mode");

                // Cleared before cleanup so Update stops stepping the engine it is about to
                // release.
                _running = false;

                Debug.Log("[PhysiologyController] CleanUp controller");

                CleanUpController();

                Debug.Log("[PhysiologyController] Activate blackout");
                var blackoutSignal = await _blackout.ShowAndGetHideTask(0f, 0f);

                Supyrb.Signals.Get<StartClockSignal>().Dispatch();

                
                Debug.Log("[PhysiologyController] Successfully finished");

                // Without debriefing no statistics or report are written; the loading and blackout
                // screens are hidden and the scenario detail screen opens.
                if (!isWithDebriefing)
                {
                    Debug.Log("[PhysiologyController] Hide loading");

                    loading.Hide();

                    Debug.Log("[PhysiologyController] Hide blackout");

                    blackoutSignal.FireOperation();

                        
                    Supyrb.Signals.Get<MainMenuShowModuleSignal>().Dispatch(MainMenuModuleId.ScenarioDetail);

                    return;
                }

                var statData = new StatisticsData.Item(_launchTime)
                {
                    score = _grader.CalculateTotalPercent() * 100,
                    mode = (int) _caseMode
                };

                // The report path is generated before the totals are zeroed and the report is
                // stored, and then passed to the debriefing.
                string path = _statisticsManager.GeneratePath(statData, false, _currentScenario);
                statData.SetTotals(0, 0, 0, 0);
                await _statisticsManager.AddReport(_scenario.id, _scenario.specializationIds, statData, false, token);

                _debriefingController.SetScoreAndPath((int)statData.score, path);

                // True when the session's Debriefing flag is unset or false; with learning mode it
                // selects the algorithm view instead of the full report.
                var debug = !SessionData.Get(SessionData.Key.Debriefing, false);
                if (_caseMode == CaseMode.Learning & debug)
                {
                    GetComponent<PhysiologyReportViewController>().GenerateAlgo(_playfab.AuthData?.UserName, _launchTime, _caseMode, _scenario, _grader,
                        () => Supyrb.Signals.Get<MainMenuShowModuleSignal>().Dispatch(MainMenuModuleId.ScenarioDetail),
                        path);
                    _debriefingController.InitAlgo();
                }
                else
                {
                    await GetComponent<PhysiologyReportViewController>().GenerateReport(_playfab.AuthData?.UserName, _launchTime, _caseMode, _scenario, _grader,
                        () => Supyrb.Signals.Get<MainMenuShowModuleSignal>().Dispatch(MainMenuModuleId.ScenarioDetail),
                        path);
                    _debriefingController.Init(_caseMode, Opt<string>.None());
                }
                

                Debug.Log("[PhysiologyController] Hide loading");

                loading.Hide();

                Debug.Log("[PhysiologyController] Hide blackout");

                blackoutSignal.FireOperation();
                Supyrb.Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.Debriefing);
            }
            catch (Exception e)
            {
                // Any failure while finishing resets the blackout and loading screens, shows a
                // warning and returns to the scenario detail screen.
                Debug.LogError("[Report generating exceptions] Can't finish scenario - unexpected exception. Check next logs...: " + e);
                _blackout.Reset();
                loading.Hide();
                Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(432)));
                Supyrb.Signals.Get<MainMenuShowModuleSignal>().Dispatch(MainMenuModuleId.ScenarioDetail);
            }
        }

        /// <summary>
        /// Scales how fast real time is turned into engine steps: 0 pauses the simulation and 2
        /// runs twice as many steps per frame.
        /// </summary>
        public void SetSimulationSpeed(float speed)
        {
            _simulationSpeed = speed;
        }

        /// <summary>
        /// Must run after _running is cleared; it nulls _pulseData and _engine so UpdatePulseEngine
        /// returns early, detaches the engine handlers, and releases the patient controller and the
        /// loaded model.
        /// </summary>
        private void CleanUpController()
        {
            _eyelidCts?.Cancel();
            _eyelidCts = null;
            // Set to true so the next case starts from open eyelids.
            _lastEyelidState = true;
            _view.ScenarioFinish();

            _pulseData = null;
            _engine.SetEventHandler(null);
            _engine.SetLogListener(null);
            _engine = null;

            Supyrb.Signals.Get<ChangePlayerManagerCameraType>().Dispatch(ChangePlayerManagerCameraType.Type.None);


            Destroy(_patientController);
            // The model came from Addressables, so it is released through Addressables and not
            // destroyed directly.
            if(_model != null)
                Addressables.ReleaseInstance(_model);
        }

        public override bool IsRunning() => _running;

        /// <summary>
        /// The scenario selector sends this controller only scenarios of type "6".
        /// </summary>
        public override IEnumerable<string> GetSupportedScenarioTypes() 
            => new[] { "6" };

        /// <summary>
        /// Brings one data file of the scenario up to date from the server, in the current language, and
        /// reads the local copy; when the update fails the copy fetched before is read.
        /// </summary>
        private async UniTask<Res<string>> LoadDataFile(string fileName, CancellationToken cancellationToken)
        {
            var languageCode = _language.CurrentLanguage.LanguageCode;
            // The language code appears in both the remote path and the local directory, so each
            // language keeps its own local copy of a file.
            var config = JsonFileUpdateConfig.ForGs($"IxnobexBooks/Physiology/{languageCode}/{fileName}.json", $"{DirectoryPath.PhysiologyFiles}{languageCode}/", fileName);
            if ((await JsonBatchFileUpdater.UpdateFiles(_playfab.GetApiAccess(), new List<JsonFileUpdateConfig> { config }, null, cancellationToken)).IsErr(out var err))
            {
                Debug.LogError($"[PhysiologyController] Failed to update {fileName}, will try to use the cached file: {err}");
            }

            // The local copy is read whether or not the update succeeded; if the read fails, its
            // error is returned and Launch stops with a failed status.
            return await LocalFileProcessor.ReadLocalJsonAsync(config, cancellationToken);
        }

        public void OpenDocument(string filePath)
        {
            _fileOpener.OpenFile(filePath);
        }

        public void Repeat()
        {
        }
    }
}
