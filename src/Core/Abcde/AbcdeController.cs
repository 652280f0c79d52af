/*
 * Runs the ABCDE physiology case: it loads the scene, the case JSON files, diagnostic data,
 * grading and media, advances the running scenario each frame, grades user actions and tears
 * everything down on finish. Launch goes through LaunchInternal and LoadScenarioState to build a
 * ScenarioState and a GradingManager, and a non-null _scenarioState is what marks the case as
 * running for Update, IsRunning and FinishInternal. Actions raised by the view go to the
 * simulation engine and the grader, and the grade comes back through HintCorrectSignal into
 * HintCorrect for spoken hints and correctness feedback. FetchAsync repeats the download and build
 * steps without UI to prefetch a case.
 */
using Core.Api.Files.Download;
using Core.Books;
using Core.Loading;
using Core.Signals;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;
using Core.ReportViewer;
using Core.Debriefing;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using System;
using Core.Abcde.Diagnostic;
using Core.Abcde.Grading;
using Core.Abcde.Models;
using Core.Abcde.Models.Actions;
using Core.Abcde.Report.ReportGenerator;
using Core.Api;
using Core.Blackout;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.ScenarioSelector;
using Core.Prefetch;
using Core.Selector;
using Core.SpeechKit;
using Core.Statistics;
using Core.UI;
using Core.CorrectnessIndicator;
using Core.Miscellaneous;
using Core.PF.TitleData;
using Core.PlayerManager;
using Core.Abcde.Patient;
using Core.Abcde.ContactPoints;
using Core.Abcde.Models.ActionModels;
using Newtonsoft.Json;

namespace Core.Abcde
{
    /// <summary>
    /// Registered as a prefetchable controller so the case prefetcher can call Matches and
    /// FetchAsync for scenarios of the supported type.
    /// </summary>
    public class AbcdeController : ScenarioControllerBase, IPrefetchableCaseController
    {
        [SerializeField] RuntimeAnimatorController characterAnimatorController;
        [SerializeField] ScrollHintController topScrollHint;
        [SerializeField] ScrollHintController botScrollHint;
        [SerializeField] Button botSkipDialogButton;
        [SerializeField] GameObject bottomButtonsPanelRoot;
        /// <summary>
        /// Builds the debriefing report in FinishInternal, either the Algo or the Primary variant.
        /// </summary>
        [SerializeField] protected AbcdeReportGenerator reportGenerator;

        [Inject] IMediaWarmupService _mediaWarmupService;
        [Inject] IApiAccessProvider _apiAccessProvider;
        [Inject] IS3ConfigProvider _s3ConfigProvider;

        /// <summary>
        /// Created fresh in each launch once the patient's audio source exists, and terminated and
        /// cleared in FinishInternal.
        /// </summary>
        AudioManager _audioManager;
        [Inject] AudioSource _audioSource;
        [Inject] IBlackout _blackout;
        [Inject] DbRef _dbRef;
        [Inject] Language _language;

        [Inject] DebriefingController _debriefingController;

        PhysicalExamManager _physicalExamManager;
        [Inject] protected IPlayerManager _playerManager;
        [Inject] ReportController _reportController;
        [Inject] IScenarioControllerAggregator _scenarioControllerAggregator;
        /// <summary>
        /// Null whenever no case is running; it is set by LaunchInternal and cleared by
        /// FinishInternal or by the failure cleanup in LaunchInternal.
        /// </summary>
        protected ScenarioState _scenarioState;
        [Inject] Speaker _speaker;
        public GradingManager GradingManager => _gradingManager;
        /// <summary>
        /// Built in LaunchInternal from the scenario's check table, and cleared together with
        /// _scenarioState.
        /// </summary>
        private GradingManager _gradingManager;
        protected AbcdeView _view;
        [Inject] private ICorrectnessIndicator _correctnessIndicator;

        [Inject] readonly CasePrefetcher _casePrefetcher;
        [Inject] readonly ISingleTextFileLoader _singleTextFileLoader;

        protected PatientController PatientController;
        private AbcdeSignals.HintCorrectSignal _hintCorrectSignal;
        private AbcdeSignals.SetSimulationSpeedSignal _setSimulationSpeedSignal;
        /// <summary>
        /// Multiplier passed to ScenarioState.Update each frame; reset to 1 on every launch and
        /// changed only through SetSimulationSpeedSignal.
        /// </summary>
        private float _simulationSpeed;

        /// <summary>
        /// These ids tag each JSON file config and are matched by the switch in LoadScenarioState
        /// and the lookups in FetchAsync, so they must stay unique.
        /// </summary>
        private const string BaseId = "base";
        private const string StateId = "state";
        private const string DrmId = "drm";
        private const string DataId = "data";
        private const string StatusId = "status";

        private CancellationTokenSource _cts;
        
        /// <summary>
        /// Requires AbcdeView and PhysicalExamManager on the same GameObject; both are fetched here
        /// once and used for the whole lifetime of the controller.
        /// </summary>
        void Awake()
        {
            _casePrefetcher.AddController(this);
            _scenarioControllerAggregator.AddScenarioController(this);
            _view = GetComponent<AbcdeView>();
            _physicalExamManager = GetComponent<PhysicalExamManager>();
            // Signal listeners are added here and removed in OnDestroy, so they live as long as
            // the component does.
            Supyrb.Signals.Get(out _hintCorrectSignal);
            _hintCorrectSignal.AddListener(HintCorrect);
            Supyrb.Signals.Get(out _setSimulationSpeedSignal);
            _setSimulationSpeedSignal.AddListener(SetSimulationSpeed);

            // Handles an action the user picked in the view; it reads _scenarioState and
            // GradingManager, so it expects a launched case.
            _view.OnPulseActionRequest += (action, senderName) =>
            {
                Supyrb.Signals.Get<AbcdeSignals.PatientActionReactor>().Dispatch(action, _blackout);

                // Actions with selections become one or more simulation-engine actions processed
                // in order; an action without selections is only known as the gloves case.
                if (action.Selections.Any())
                {
                    var actions = action.ToSeAction();
                    foreach (var seAction in actions)
                    {
                        _scenarioState.Engine.ProcessAction(seAction);
                    }
                }
                else
                {
                    if (action.Id == "Gloves")
                    {
                        _playerManager.ActivateGlovesAnimation().Forget();
                    }
                    else
                    {
                        Debug.LogError($"[AbcdeController] Failed to process unknown action without selections: {action.Id} | {action.Name}");
                    }
                }

                // Grading uses the pulse snapshot, the current pulse time and the data requests
                // active right now; if registration fails the action is not added to the history
                // and no hint or cancellation follows.
                if (GradingManager.RegisterUserPulseAction(action, _scenarioState.SnapshotPulseData, _scenarioState.PulseTime, GetComponent<DataRequestViewController>().GetActiveDataRequestModels(), senderName).IsErr(out var err, out var grade))
                {
                    Debug.LogError($"[ABCDE] Failed to register action: {err}");
                    return;
                }

                _view.DiseaseHistoryPanelViewController.AddPhysiologyAction(action, _scenarioState.PulseTime);

                // HintCorrect listens to this signal, so the grade here is what drives spoken
                // hints and the correctness indicator.
                Supyrb.Signals.Get<AbcdeSignals.HintCorrectSignal>().Dispatch(grade);

                // Cancel events apply only once the grade is done; any scheduled scenario event
                // whose id is listed is removed, and an id with no match is only logged as FAIL.
                if (!grade.Done()) return;
                var eventsToCancel = grade.GradingModel.CancelEvents;
                if (eventsToCancel.Count == 0) return;
                Debug.Log($"[AbcdeController] Action grade has cancel events: {string.Join(", ", eventsToCancel)}");
                
                foreach (var eventId in eventsToCancel)
                {
                    var eventFound = _scenarioState.ScenarioData.Events.Any(e => e.Id == eventId);
                    Debug.Log($"[AbcdeController] Canceling event: {eventId} - {(eventFound ? "OK" : "FAIL")}");
                    // RemoveAll deletes every event sharing the id, so duplicates are all
                    // cancelled; with no match the list is left unchanged.
                    _scenarioState.ScenarioData.Events.RemoveAll(e => e.Id == eventId);
                }
            };
        }

        void SetSimulationSpeed(float speed)
        {
            _simulationSpeed = speed;
        }

        /// <summary>
        /// Picks which hint to speak and what correctness feedback to show for a graded action, by
        /// case mode; Exam mode gives neither.
        /// </summary>
        protected virtual void HintCorrect(ICorrectableAction action)
        {
            switch (_scenarioState.CaseMode)
            {
                case CaseMode.Learning:
                {
                    // In Learning mode an erroneous action with its own hint speaks that hint;
                    // otherwise the hint of the first incomplete action is spoken, if any.
                    if (action.Error() && action.Hint().IsSome(out var errorHint))
                    {
                        Supyrb.Signals.Get<AbcdeSignals.AudioManagerPlayHintSkipBriefingSignal>().Dispatch(errorHint);
                    }
                    else
                    {
                        if (GradingManager.GetFirstIncompleteActionHint().IsSome(out var noErrorHint))
                        {
                            Supyrb.Signals.Get<AbcdeSignals.AudioManagerPlayHintSkipBriefingSignal>().Dispatch(noErrorHint);
                        }
                    }

                    break;
                }

                case CaseMode.Result:
                {
                    // In Result mode a non-gradable action speaks the first incomplete action
                    // hint; if none exists the switch is left, though the indicator below still
                    // runs.
                    if (!action.Gradable())
                    {
                        if (GradingManager.GetFirstIncompleteActionHint().IsSome(out var hint))
                        {
                            Supyrb.Signals.Get<AbcdeSignals.AudioManagerPlayHintSkipBriefingSignal>().Dispatch(hint);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // This runs after the branch above, so a non-gradable action that is also an
                    // error with a hint can dispatch two hints in a row.
                    if (action.Error() && action.Hint().IsSome(out var errorHint))
                    {
                        Supyrb.Signals.Get<AbcdeSignals.AudioManagerPlayHintSkipBriefingSignal>().Dispatch(errorHint);
                    }

                    break;
                }
                case CaseMode.Exam:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Outside Exam mode, an error or a non-gradable action shows Incorrect; a correct
            // gradable action shows Correct only in Learning, so Result mode never shows Correct.
            if (_scenarioState.CaseMode != CaseMode.Exam)
            {
                if (action.Gradable())
                {
                    if (action.Error())
                    {
                        _correctnessIndicator.Incorrect().Forget();
                    }
                    else
                    {
                        if (_scenarioState.CaseMode is CaseMode.Learning)
                            _correctnessIndicator.Correct().Forget();
                    }
                }
                else
                {
                    _correctnessIndicator.Incorrect().Forget();
                }
            }
        }

		void Update()
        {
            // Nothing advances before launch completes or after finish, because both leave
            // _scenarioState null.
            if (!IsRunning()) return;
            _scenarioState.Update(_simulationSpeed);

            // Update Time
            _view.timerTmp.text = TimeSpan.FromSeconds(_scenarioState.PulseTime).ToString(@"mm\:ss");
        }

        public override async UniTask<ICaseLoadStatus> Launch(ScenarioSelectorData scenario, CaseMode launchingMode, ArrayList args)
        {
            // IsLoading brackets the whole launch so other code can tell a load is in progress.
            IsLoading = true;
            var result = await LaunchInternal(scenario, launchingMode);
            IsLoading = false;
            return result;
        }

        /// <summary>
        /// Builds a running case in a fixed order: graphics, data and grading, patient, audio,
        /// physical exam, media, camera placement, hook, view, then blackout fade and timer start.
        /// </summary>
        async UniTask<ICaseLoadStatus> LaunchInternal(ScenarioSelectorData scenario, CaseMode launchingMode)
        {
            SessionData.Set(SessionData.Key.Location, $"ABCDE - ID: {scenario.id} | Name: {scenario.name} | Mode: {launchingMode.ToString()}");
            Debug.Log($"[Launcher] Started Physiology scenario -> ID: {scenario.id} Name: {scenario.name}.");

            Signals.ShowLoadingLogSignal.Send("Loading");

            Signals.ShowLoadingLogSignal.Send("Preparing graphics");
            var graphicsLoadStatus = await LoadSceneAndModel(scenario.GetLocationKey(), scenario.GetModelKey());

            // A failed scene or model load is returned as is; any other status is taken to be a
            // success carrying the model.
            if (graphicsLoadStatus is FailedLoadStatus graphicsLoadFail) return graphicsLoadFail;
            var model = (graphicsLoadStatus as SuccessModelLoadStatus).Model;

            var cts = new CancellationTokenSource();
            var launched = false;

            try
            {
                loading.SetTitle(TextData.Get(8));
                // The loading screen's cancel button cancels this token, which is passed to every
                // awaited loader; the resulting OperationCanceledException becomes a Cancelled
                // status.
                loading.SetCancelButton(() => { cts.Cancel(); });

                Signals.ShowLoadingLogSignal.Send("Preparing data");
                loading.SetTitle(TextData.Get(253));
                // On success this assigns _scenarioState straight away, so the finally block below
                // can dispose it if a later step fails.
                if ((await LoadScenarioState(scenario, launchingMode, model, cts.Token)).IsErr(out var err, out _scenarioState))
                    return new FailedLoadStatus(err.ToString(), FailedLoadStatus.ErrorType.EdiStatusError);

                _simulationSpeed = 1f;

                // Grading needs the scenario's check table plus the diagnostic and scenario data
                // loaded just above.
                if (Core.Abcde.Grading.GradingManager.New(scenario.CheckTableId, _scenarioState.DiagnosticData, _scenarioState.ScenarioData, _dbRef).IsErr(out var err2, out _gradingManager))
                    return new FailedLoadStatus(err2.ToString(), FailedLoadStatus.ErrorType.EdiStatusError);

                try
                {
                    // The last valid pose is the default; a patient state of AbcdeLieDownAmbulance
                    // picks the first one, and an unknown state keeps the default after logging.
                    var patientValidPoseName = PatientController.ValidPoses[^1];
                    if (_scenarioState.DiagnosticData.ScenarioRuntimeData.PatientStateId.IsSome(out var patientStateId))
                    {
                        var patientState = _dbRef.SourceLoader.PatientStateCaseList.FirstOrDefault(s => s.Id == patientStateId);
                        if (patientState != null)
                        {
                            switch (patientState.State)
                            {
                                case "AbcdeLieDown":
                                    patientValidPoseName = PatientController.ValidPoses[^1];
                                    break;
                                case "AbcdeLieDownAmbulance":
                                    patientValidPoseName = PatientController.ValidPoses[0];
                                    break;
                                default:
                                    Debug.LogError($"[AbcdeController] Invalid patient pose: {patientState.State}, will use lie_down");
                                    break;
                            }
                        }
                    }

                    // The third argument is the negation of IsPatientDressed, so an undressed
                    // patient gives true; any exception here becomes a PatientLoadError status.
                    PatientController = PatientInitializer.Do(model, characterAnimatorController, !_scenarioState.DiagnosticData.ScenarioRuntimeData.IsPatientDressed, patientValidPoseName);
                }
                catch (Exception e)
                {
                    return new FailedLoadStatus($"Failed to initialize patient controller: {e}", FailedLoadStatus.ErrorType.PatientLoadError);
                }

                Supyrb.Signals.Get<ChangePlayerManagerCameraType>().Dispatch(ChangePlayerManagerCameraType.Type.Watch);
                _speaker.SetCharacterTypeGender(CharacterType.Patient, CharacterGender.Female);
                // A gender value of 1 gives a male AI voice, every other value a female one; the
                // patient character type is set to female first.
                var patientGender = _scenarioState.DiagnosticData.ScenarioRuntimeData.Patient.AgePeriod.Gender.Value == 1 ? CharacterGender.Male : CharacterGender.Female;

                _speaker.SetCharacterTypeGender(CharacterType.Ai, patientGender);

                _audioManager = new AudioManager(_speaker, _audioSource, PatientController.audioSource, topScrollHint, botScrollHint, bottomButtonsPanelRoot, botSkipDialogButton);

                await _physicalExamManager.Init(model, _scenarioState.DiagnosticData.ScenarioRuntimeData.Patient.PointsOffset, launchingMode, _scenarioState.DiagnosticData.ScenarioRuntimeData, cts.Token);

                var mediaLoader = new MediaLoader(scenario, Opt<CaseMode>.Some(launchingMode), _scenarioState.DiagnosticData, _speaker, GradingManager, _s3ConfigProvider, Opt<ILoading>.Some(loading), _language.CurrentLanguage, _apiAccessProvider);
                // When media fails to load the user picks from a three-button prompt: 1 aborts
                // with MediaLoadError, 3 aborts as Cancelled, and 2 carries on without the media.
                if ((await mediaLoader.Load(Opt<IMediaWarmupService>.Some(_mediaWarmupService), cts.Token)).IsErr())
                {
                    switch (await ShowPromptWindow())
                    {
                        case 1:
                            return new FailedLoadStatus(string.Empty, FailedLoadStatus.ErrorType.MediaLoadError);
                        case 3:
                            return new FailedLoadStatus(string.Empty, FailedLoadStatus.ErrorType.Cancelled);
                    }
                }

                // The loaded location scene must contain an object named LayDownPoint; its
                // transform places the patient and orients the orbit camera.
                var patientStartTransform = GameObject.Find("LayDownPoint").transform;
                PatientController.SetPatientPoint(patientStartTransform);

                Supyrb.Signals.Get<PatientLayDownSignal>().Dispatch(true);
                Supyrb.Signals.Get<SetOrbitCameraRotationToLayDownPointSignal>().Dispatch(patientStartTransform.eulerAngles);

                var side = true;
                // The second test uses Unity's object truth check, which also rejects a destroyed
                // object; without an OrbitStart the side stays true.
                if (GameObject.Find("OrbitStart") is { } orbitStartGameObject && orbitStartGameObject)
                {
                    var orbitStartPosition = orbitStartGameObject.transform.position;
                    var patientPosition = patientStartTransform.position;
                    // The y of the cross product tells which side of the patient's forward axis
                    // the orbit start lies on; forward (0,0,1) with an offset of (1,0,0) gives y =
                    // 1, so side is true and the Beginning limit is used.
                    side = Vector3.Cross(patientStartTransform.forward, orbitStartPosition - patientPosition).y > 0;
                }

                Supyrb.Signals.Get<SetOrbitCameraLimitSignal>().Dispatch(side ? SetOrbitCameraLimitSignal.Limit.Beginning : SetOrbitCameraLimitSignal.Limit.AfterBeginning, patientStartTransform, null);

				Supyrb.Signals.Get<AbcdeSignals.SetPatientPostToDefaultSignal>().Dispatch();

                // Hook for derived controllers, awaited after the patient and camera are set and
                // before the view is initialised.
                await PostLaunch(scenario, cts);

                // initialize view
                _view.Launch(_scenarioState, GradingManager);

                // opening text (e.g. context)
                if (_scenarioState.Scenario.Briefing.IsSome(out var briefingText))
                {
                    _view.DiseaseHistoryPanelViewController.AddBriefing(briefingText);
                    _audioManager.PlayBriefing(briefingText).Forget();
                }

                // fade out blackout and start scenario
                var blackoutFinalizeTask = await _blackout.ShowAndGetHideTask(0, 0);
                // Fires the returned hide task, so the fade runs without holding up the rest of
                // the launch.
                blackoutFinalizeTask.FireOperation();
                SpeakHintInLearningModeWithDelay().Forget();
                Supyrb.Signals.Get<StartTimerSignal>().Dispatch();
                // Marked ready only after the timer signal, as the last step before the case is
                // cached and reported as launched.
                _scenarioState.SetReady();

                // Launch passes true here, while FetchAsync passes false for the same scenario and
                // language.
                CaseCache.AddCachedScenario(scenario.id, _language.CurrentLanguage, true);

                launched = true;
                return new SuccessCaseLoadStatus();
            }
            catch (OperationCanceledException)
            {
                return new FailedLoadStatus("", FailedLoadStatus.ErrorType.Cancelled);
            }
            finally
            {
                // Any return or exception before launched is set, including grading, patient or
                // media failures, disposes the partly built state and grading manager so IsRunning
                // reports false.
                if (!launched && _scenarioState != null)
                {
                    _scenarioState.Dispose();
                    _scenarioState = null;
                    _gradingManager = null;
                }
            }
        }

        /// <summary>
        /// Receives the launch's token source so an override can observe or trigger the same
        /// cancellation; the base version does nothing.
        /// </summary>
        protected virtual UniTask PostLaunch(ScenarioSelectorData scenario, CancellationTokenSource cts)
        {
            return UniTask.CompletedTask;
        }
        
        static async UniTask<int> ShowPromptWindow()
        {
            // The box starts at 0 and each button writes 1, 2 or 3; WaitUntil checks it every
            // frame until a button has been pressed.
            var resultCode = new Box<int>(0);
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning3Config(
                new WarningTextConfig(TextData.Get(423)),
                new WarningButtonConfig(TextData.Get(424), () =>
                {
                    resultCode.value = 1;
                }),
                new WarningButtonConfig(TextData.Get(425), () =>
                {
                    resultCode.value = 2;
                }),
                new WarningButtonConfig(TextData.Get(426), () =>
                {
                    resultCode.value = 3;
                })));

            await UniTask.WaitUntil(() => resultCode.value != 0);

            return resultCode.value;
        }

        /// <summary>
        /// Only in Learning mode, one second after the blackout fade starts, speaks the hint of the
        /// first incomplete action, if there is one.
        /// </summary>
        async UniTaskVoid SpeakHintInLearningModeWithDelay()
        {
            if (_scenarioState.CaseMode != CaseMode.Learning) return;

            await UniTask.Delay(TimeSpan.FromSeconds(1));

            if (GradingManager.GetFirstIncompleteActionHint().IsSome(out var hint))
            {
                Supyrb.Signals.Get<AbcdeSignals.AudioManagerPlayHintSignal>().Dispatch(hint);
            }
        }

        [Pure]
        List<JsonFileUpdateConfig> GetJsonFileUpdateConfigs(ScenarioSelectorData scenario)
        {
            (string Id, string FileName)[] files =
            {
                (BaseId, "AbcdeBaseActionModels"),
                (DrmId, "DataRequestModels"),
                (DataId, DataId + scenario.id)
            };
            // With a language code of en and scenario id 12, the data file becomes
            // IxnobexBooks/PhysiologyV2/en/data12.json tagged data, and the state file
            // IxnobexBooks/PhysiologyV2/state12.json tagged state.
            var translatedPath = $"IxnobexBooks/PhysiologyV2/{_language.CurrentLanguage.LanguageCode}/";
            var configs = files.Select(f => JsonFileUpdateConfig.ForGs(translatedPath + f.FileName + ".json", DirectoryPath.PhysiologyFiles, f.Id)).ToList();
            configs.Add(JsonFileUpdateConfig.ForGs($"IxnobexBooks/PhysiologyV2/state{scenario.id}.json", DirectoryPath.PhysiologyGeneralFiles, StateId));
            configs.Add(JsonFileUpdateConfig.ForGs("IxnobexBooks/PhysiologyV2/status.json", DirectoryPath.PhysiologyGeneralFiles, StatusId));
            return configs;
        }

        [Pure]
        async UniTask<Res<ScenarioState>> LoadScenarioState(ScenarioSelectorData scenario, CaseMode caseMode, GameObject model, CancellationToken cancellationToken)
        {
            var configs = GetJsonFileUpdateConfigs(scenario);

            // Progress is shown on the loading screen; an update failure is only logged, and the
            // method goes on with whatever files are already stored locally.
            if ((await JsonBatchFileUpdater.UpdateFiles(_apiAccessProvider.GetApiAccess(), configs, progressPercentage =>
                {
                    loading.SetProgress("", progressPercentage);
                }, cancellationToken)).IsErr(out var err))
            {
                Debug.LogError($"[AbcdeController] Failed to update scenario state files, will try to use cached files: {err}");
            }

            string baseJson = null, stateJson = null, drmJson = null, dataJson = null;
            Status status = null;

            foreach (var config in configs)
            {
                // Any file that cannot be read locally ends the load with an error naming the
                // config id.
                if ((await LocalFileProcessor.ReadLocalJsonAsync(config, cancellationToken)).IsErr(out var err2, out var rJson))
                {
                    return $"Failed to read {config.Id}: {err2}";
                }

                switch (config.Id)
                {
                    case BaseId:
                        baseJson = rJson;
                        break;
                    case StateId:
                        stateJson = rJson;
                        break;
                    case DrmId:
                        drmJson = rJson;
                        break;
                    case DataId:
                        dataJson = rJson;
                        break;
                    case StatusId:
                        // Status is parsed as soon as it is read, since DiagnosticData.Create
                        // below needs the parsed object rather than the raw JSON.
                        if (Status.FromJson(rJson).IsErr(out var err3, out status))
                            return err3;
                        break;
                }

            }

            // Diagnostic data is built from the books path of the S3 config together with the
            // parsed status and scenario.
            if ((await DiagnosticData.Create(_singleTextFileLoader, _s3ConfigProvider.S3Config.BooksConfig.GetBooksCurrentPath(), status, scenario, _dbRef, cancellationToken)).IsErr(out var err4, out var diagnosticData))
            {
                return err4;
            }

            // The raw JSON strings are handed to ScenarioState.New, which parses them.
            return ScenarioState.New(caseMode, scenario, diagnosticData, model, stateJson, dataJson, baseJson, drmJson, _dbRef);
        }

        #region Finish
        /// <summary>
        /// Clears media warmup before tearing down; IsLoading brackets the teardown as it does in
        /// Launch.
        /// </summary>
        public override async UniTask Finish(bool isWithDebriefing, string critical = null, CancellationToken token = default)
        {
            IsLoading = true;
            _mediaWarmupService.Clear();
            await FinishInternal(isWithDebriefing, token);
            IsLoading = false;
        }

        async UniTask FinishInternal(bool isWithDebriefing, CancellationToken token)
        {
            // Returns early when no case is running, so a second call after the state has been
            // cleared does nothing.
            if (_scenarioState == null) return;
            _speaker.StopSpeaking();
            loading.Show(TextData.Get(210));
            Supyrb.Signals.Get<ChangePlayerManagerCameraType>().Dispatch(ChangePlayerManagerCameraType.Type.Normal);

            if (isWithDebriefing)
            {
                // The session exam flag turns off the primary-report path; the Algo report is used
                // only when that flag is off and the case mode is Learning, so Learning gives Algo
                // while Result or a set exam flag gives Primary.
                var generatePrimaryReport = !SessionData.Get(SessionData.Key.IsAbcdeExamMode, false);
                var generateAlgoReport = _scenarioState.CaseMode == CaseMode.Learning && generatePrimaryReport;
                try
                {
                    if (generateAlgoReport)
                    {
                        await reportGenerator.Algo(_scenarioState, GradingManager, token);
                        _debriefingController.InitAlgo();
                    }
                    else
                    {
                        await reportGenerator.Primary(_scenarioState, GradingManager, token);
                        _debriefingController.Init(_scenarioState.CaseMode, Opt<string>.None());
                    }
                }
                catch (Exception e)
                {
                    // A report failure is only logged, so teardown and navigation below still run.
                    Debug.LogError($"[ABCDE] Error while generating report: {e}");
                }
            }

            _view.Finish();
            _physicalExamManager.Clear();
            _scenarioState.Dispose();
            // The case mode is read before _scenarioState is cleared on the next line, because it
            // is needed for the prof-mode check after the start scene loads.
            var examMode = _scenarioState.CaseMode == CaseMode.Exam;
            _scenarioState = null;
            _gradingManager = null;
            _audioManager?.Terminate();
            _audioManager = null;

            await _sceneLoader.InitStartScene();
            loading.Hide();

            // At exam mode show prof pin window.
            if (PlayerPrefs.HasKey("PROF_MODE") & examMode)
            {
                Debug.Log("[ABCDE] Prof mode activated. Awaiting ProfPinModal window...");
                await ExaminatorAwaiter.WaitConfirmation(token);
                Debug.Log("[ABCDE] Prof mode closed. Continue scenario finish...");
            }

            // With debriefing the menu opens the debriefing popup, otherwise it goes back to the
            // scenario module; the finished signal is sent last in both cases.
            if (isWithDebriefing)
            {
                Supyrb.Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.Debriefing);
            }
            else
            {
                Supyrb.Signals.Get<MainMenuShowModuleSignal>().Dispatch(MainMenuModuleId.Scenario);
            }

            Supyrb.Signals.Get<CaseControllerFinishedSignal>().Dispatch();
        }
        #endregion

        /// <summary>
        /// A non-null scenario state is the single running flag used by Update and FinishInternal
        /// too.
        /// </summary>
        public override bool IsRunning()
        {
            return _scenarioState != null;
        }

        public override IEnumerable<string> GetSupportedScenarioTypes()
        {
            // The single scenario type string that Matches compares against.
            return new[] { "8" };
        }

        void OnDestroy()
        {
            // The null checks cover an object destroyed before its listeners were added.
            _hintCorrectSignal?.RemoveListener(HintCorrect);
            _setSimulationSpeedSignal?.RemoveListener(SetSimulationSpeed);
        }

        public bool Matches(Case @case)
        {
            // Compares the case's scenario type as a string, so only a ScenarioSelectorData whose
            // type prints as 8 matches.
            return @case is ScenarioSelectorData data && GetSupportedScenarioTypes().Contains(data.ScenarioType.ToString());
        }

        /// <summary>
        /// Prefetches a case without UI: scene and model, case files, diagnostic data, parsed
        /// scenario and grading, then media; unlike launch, a failed file update ends with an error
        /// instead of falling back to cached files.
        /// </summary>
        public async UniTask<Res> FetchAsync(Case @case, CancellationToken cancellationToken)
        {
            if (!Matches(@case)) return "Unsupported case";
            var scenario = (ScenarioSelectorData)@case;

            if ((await PrefetchSceneAndModel(scenario.GetLocationKey(), scenario.GetModelKey(), cancellationToken)).IsErr(out var prefetchSceneAndModelError))
            {
                return prefetchSceneAndModelError;
            }

            var configs = GetJsonFileUpdateConfigs(scenario);

            if ((await JsonBatchFileUpdater.UpdateFiles(_apiAccessProvider.GetApiAccess(), configs, null, cancellationToken)).IsErr(out var err))
            {
                return err;
            }

            // Each needed file is looked up by id in the config list, so a missing config is
            // reported instead of throwing.
            var statusJsonConfig = configs.FirstOrDefault(c => c.Id == StatusId);
            if (statusJsonConfig == null) return "status file config not found";

            if ((await LocalFileProcessor.ReadLocalJsonAsync(statusJsonConfig, cancellationToken)).IsErr(out var err3, out var statusJson))
            {
                return $"Failed to read {statusJsonConfig.Id}: {err3}";
            }

            if (Status.FromJson(statusJson).IsErr(out var err2, out var status)) return err2;

            if ((await DiagnosticData.Create(_singleTextFileLoader, _s3ConfigProvider.S3Config.BooksConfig.GetBooksCurrentPath(), status, scenario, _dbRef, cancellationToken)).IsErr(out var err1, out var diagnosticData))
            {
                return err1;
            }

            var scenarioDataJsonConfig = configs.FirstOrDefault(c => c.Id == DataId);
            if (scenarioDataJsonConfig == null) return "scenario data file config not found";

            if ((await LocalFileProcessor.ReadLocalJsonAsync(scenarioDataJsonConfig, cancellationToken)).IsErr(out var err4, out var scenarioDataJson))
            {
                return $"Failed to read {scenarioDataJsonConfig.Id}: {err4}";
            }

            var baseActionsJsonConfig = configs.FirstOrDefault(c => c.Id == BaseId);
            if (baseActionsJsonConfig == null) return "base actions file config not found";

            if ((await LocalFileProcessor.ReadLocalJsonAsync(baseActionsJsonConfig, cancellationToken)).IsErr(out var err5, out var baseActionsJson))
            {
                return $"Failed to read {baseActionsJsonConfig.Id}: {err5}";
            }

            // Deserialisation errors are turned into error results, so a malformed file makes the
            // prefetch fail instead of throwing.
            List<ActionModel> baseActionModels;
            ScenarioData scenarioData;
            try
            {
                baseActionModels = JsonConvert.DeserializeObject<List<ActionModel>>(baseActionsJson);
            }
            catch (Exception e)
            {
                return $"Failed to deserialize base action models: {e}";
            }

            try
            {
                scenarioData = JsonConvert.DeserializeObject<ScenarioData>(scenarioDataJson);
            }
            catch (Exception e)
            {
                return $"Failed to deserialize scenario data: {e}";
            }

            // Scenario data is linked to the base action models before grading is built, the same
            // inputs ScenarioState gets at launch.
            if (scenarioData.Init(baseActionModels).IsErr(out var err6))
            {
                return err6;
            }

            // Grading is built here only so the media loader can be given it; the object is
            // dropped once the method returns.
            if (Core.Abcde.Grading.GradingManager.New(scenario.CheckTableId, diagnosticData, scenarioData, _dbRef).IsErr(out var err7, out var gradingManager))
            {
                return err7;
            }

            // Media loads with no case mode, no loading screen and no warmup service, unlike the
            // launch path.
            var mediaLoader = new MediaLoader(scenario, Opt<CaseMode>.None(), diagnosticData, _speaker, gradingManager, _s3ConfigProvider, Opt<ILoading>.None(), _language.CurrentLanguage, _apiAccessProvider);
            if ((await mediaLoader.Load(Opt<IMediaWarmupService>.None(), cancellationToken)).IsErr(out var err8))
            {
                return err8;
            }

            CaseCache.AddCachedScenario(scenario.id, _language.CurrentLanguage, false);

            return Res.Ok();
        }


    }
}
