/*
 * Runs one manipulation training scenario, from loading to the final report. Launch loads the step
 * list for the scenario in the current language, preloads the spoken lines, loads the location and
 * model, and then starts step zero. Each step is a timeline animation, a button choice, a
 * multiselect or a mannequin session. The step's completion callback moves a shared step index in
 * the context data, and PrepareAction starts whichever step the index then points to. Reaching or
 * passing the last step calls Finish, which releases the model, builds the default or olympiad
 * report and routes the main menu. FetchAsync runs the same loading steps ahead of time so that a
 * later launch can use the cached data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Api.Files.Download;
using Core.Api.Tts;
using Core.Books;
using Core.Books.V2;
using Core.Bluetooth.CodeBase.BleModules;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Cycle;
using Core.Bluetooth.CodeBase.Models.MainDataModels;
using Core.Bluetooth.CodeBase.Models.MonitorDataModels;
using Core.Common;
using Core.ControlInstructions;
using Core.CorrectnessIndicator;
using Core.Debriefing;
using Core.Miscellaneous;
using Core.Olympiad;
using Core.PF;
using Core.PF.TitleData;
using Core.Prefetch;
using Core.ReportViewer;
using Core.ScenarioSelector;
using Core.Selector;
using Core.Signals;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.XR;
using Zenject;
using Source = Core.Books.V2.Source;

namespace Core.Manipulation
{
    public class ManipulationController : ScenarioControllerBase, IOlympiadScenarioController, IControllableByInstruction, IPrefetchableCaseController
    {
        /// <summary>
        /// Exposed through GetPlayable. Its time is set and paused by this controller, while
        /// ControlInstruction drives playback.
        /// </summary>
        [HideInInspector] public PlayableDirector playable;
        [HideInInspector] public bool isLaunched;

        /// <summary>
        /// These are filled by Zenject before Awake runs, and Awake already relies on
        /// _casePrefetcher and _scenarioSelectorController.
        /// </summary>
        [Inject] private ICorrectnessIndicator _correctnessIndicator;
        [Inject] private Speaker _speaker;
        [Inject] private IBleController _bleController;
        [Inject] private PlayfabService _playfab;
        [Inject] private ReportController _reportController;
        [Inject] private PlayfabTitleData _titleData;
        [Inject] private IScenarioSelectorController _scenarioSelectorController;
        [Inject] private DebriefingController _debriefingController;
        [Inject] private Language _language;
        [Inject] private readonly CasePrefetcher _casePrefetcher;
        [Inject] private readonly ISingleTextFileLoader _singleTextFileLoader;

        [SerializeField] private ManipulationReportGenerator reportGenerator;

        public event System.Action<ScenarioSelectorData> OnLaunch;
        public event System.Action<ManipulationModel> OnModelReady;
        public event System.Action<ManipulationRuntimeDataItem> OnActionChanged;
        public event System.Action OnFinish;

        private ContextData<ManipulationRuntimeDataItem> _contextData;
        public CaseMode mode;

        /// <summary>
        /// Guards Finish against re-entry, because step callbacks, a failed range check and a
        /// critical error can each call Finish(true).Forget() while a finish is still being
        /// awaited.
        /// </summary>
        private bool _isFinishing;

        /// <summary>
        /// The ordered step list loaded at launch. _contextData.currentActionIndex indexes into it,
        /// and its Count becomes maxSteps.
        /// </summary>
        private List<ManipulationRuntimeDataItem> _runtimeData;
        private ScenarioSelectorData _currentScenario;
        /// <summary>
        /// Collects mannequin cycles across every mannequin step of one run. It is replaced at
        /// launch and passed to the Primary report.
        /// </summary>
        private List<BraydenCycle> _braydenCycleResults = new List<BraydenCycle>();

        private SurgeryManager _surgery;
        private ManipulationMultiselect _multiselect;
        private ManipulationButtonsBase _buttons;
        /// <summary>
        /// Colour for a wrong answer, by button kind: index 0 for tagged "Button" and non-wide
        /// triangle buttons, 1 for buttons under a "Triangle" parent, 2 for ButtonL/ButtonR side
        /// buttons.
        /// </summary>
        private readonly Color[] _wrongColors = { new Color(0.735849f, 0f, 0.1664818f), new Color(255 / 255f, 0 / 255f, 0 / 255f), new Color(255 / 255f, 148 / 255f, 173 / 255f) };

        private ManipulationModel _model;
        private ControlInstruction _currentInstruction;

        /// <summary>
        /// Set only when a mannequin step starts, and read by GoToNextAction when the mannequin
        /// monitor reports back.
        /// </summary>
        private string _lastActionLabel;

        /// <summary>
        /// Registers with the prefetcher and the scenario selector so that both can hand cases to
        /// this controller. It also caches the sibling button and multiselect components that every
        /// step needs.
        /// </summary>
        private void Awake()
        {
            _casePrefetcher.AddController(this);
            _scenarioSelectorController.AddScenarioController(this);

            _multiselect = GetComponent<ManipulationMultiselect>();
            _buttons = GetComponent<ManipulationButtonsBase>();

            _contextData = new ContextData<ManipulationRuntimeDataItem>();
        }       

        /// <summary>
        /// IsLoading stays true for the whole launch, including failed and cancelled outcomes,
        /// because LaunchInternal returns a status instead of throwing.
        /// </summary>
        public override async UniTask<ICaseLoadStatus> Launch(ScenarioSelectorData scenario, CaseMode launchingMode, ArrayList args)
        {
            IsLoading = true;
            var res = await LaunchInternal(scenario, launchingMode, args);
            IsLoading = false;
            return res;
        }

        /// <summary>
        /// Returns a FailedLoadStatus when runtime data or the model cannot be loaded, or when the
        /// user cancels during the media wait. A failed audio preload is only logged, so the launch
        /// still succeeds without it.
        /// </summary>
        private async UniTask<ICaseLoadStatus> LaunchInternal(ScenarioSelectorData scenario, CaseMode launchingMode, ArrayList args)
        {
            // Per-run state is reset here, before any await, so that nothing from the previous run
            // leaks into this one.
            DirectoryPath.ClearBraydenImagesFolder();

            // A null args list counts as a normal launch.
            IsCurrentScenarioWasLaunchedInOlympiadMode = args?.Contains("olympiad") ?? false;

            _surgery = new SurgeryManager();

            _braydenCycleResults = new List<BraydenCycle>();
            _bleController.ResetData();

            Debug.Log(
                $"[Launcher] Started Manipulation scenario -> " +
                $"ID: {scenario.id} " +
                $"Name: {scenario.name}.");

            SessionData.Set(SessionData.Key.LaunchedScenarioDescription, $"MANIPULATION - ID: {scenario.id} | Name: {scenario.name} | Mode: {launchingMode}");

            ShowLoadingLogSignal.Send("Launching");

            _currentScenario = scenario;
            mode = launchingMode;

            // During the first phase the cancel button only cancels the runtime-data download. It
            // is replaced later by one that cancels both the audio and the media wait.
            var downloadDataCancellation = new CancellationTokenSource();
            loading.SetCancelButton(() =>
                downloadDataCancellation.Cancel());

            // A cancellation while this loads is caught inside LoadRuntimeData and comes back as
            // an error, so it ends in a ProcessingError status rather than CancelledByUser.
            var getRuntimeDataResult = await LoadRuntimeData(
                _titleData.S3Config.BooksConfig.GetBooksCurrentPath(),
                scenario.id,
                downloadDataCancellation.Token);

            if (getRuntimeDataResult.IsErr(out var e, out _runtimeData))
            {
                return new FailedLoadStatus(
                    $"Failed to load raw runtime data: {e}",
                    FailedLoadStatus.ErrorType.ProcessingError);
            }

            // maxSteps equals the number of loaded steps, and every range check on the step index
            // compares against it.
            _contextData.Init(scenario.id, _runtimeData.Count, mode);
            _contextData.reportInfo.items = _runtimeData;
            _contextData.reportInfo.specializationIds = scenario.specializationIds;

            _speaker.SetCharacterTypeGender(CharacterType.PatientSpeaker, CharacterGender.Male);

            // Steps that share the same Description and VoiceType need only one audio request. For
            // example, three steps with the same line and voice produce one request, while empty
            // or whitespace descriptions produce none.
            var uniqueRequests = _runtimeData
                .Where(i => !string.IsNullOrWhiteSpace(i.Description))
                .GroupBy(i => (i.Description, i.VoiceType))
                .Select(g => g.First())
                .Select(item => Speaker.SpeechLoadRequestFromCharacter(
                    item.Description,
                    _language.CurrentLanguage, 
                    item.GetCharacterType(),
                    item.GetCharacterGender(_speaker.GetCharacterTypeGender)))
                .ToList();

            var downloadAudioCts = new CancellationTokenSource();
            var anyMediaFailed = new Box<bool>(false);
            var audioDownloadPromise = _speaker.PreloadSpeech(uniqueRequests,
                audioPath => {
                    ShowLoadingLogSignal.Send($"Media loaded: {audioPath}");
                },
                progressPercentage => {
                    loading.SetProgress("", progressPercentage);
                },
                downloadAudioCts.Token);

            // The preload is awaited here, so audioDownloadResult is already set before the model
            // loads and before the later wait.
            var audioDownloadResult = await audioDownloadPromise;

            ShowLoadingLogSignal.Send("Preparing graphics");

            // PrepareCameras is passed as the callback that configures the loaded model's cameras.
            var loadModelResult = await LoadSceneAndModel(
                scenario.GetLocationKey(),
                scenario.GetModelKey(),
                true,
                PrepareCameras);

            // The audio token is cancelled before returning, so a failed model load also stops any
            // speech download still running.
            if (loadModelResult is FailedLoadStatus modelLoadFailed)
            {
                downloadAudioCts.Cancel();
                return modelLoadFailed;
            }

            // Only a failed status returns above, so this cast assumes that every other result is
            // a SuccessModelLoadStatus.
            _model = new ManipulationModel((loadModelResult as SuccessModelLoadStatus).Model);
            OnModelReady?.Invoke(_model);

            // Buttons and multiselect need the model before any step can be parsed, and
            // PrepareAction below depends on them.
            _buttons.Setup(_model);
            _multiselect.Setup(_model);

            playable = _model.PreparePlayableDirector();

            try
            {
                var cts = new CancellationTokenSource();

                // Assign cancellation handling
                loading.SetTitle(TextData.Get(420));
                // cts only guards the wait below, and cancelling it raises the
                // OperationCanceledException that the catch turns into CancelledByUser.
                loading.SetCancelButton(() =>
                {
                    downloadAudioCts.Cancel();
                    cts.Cancel();
                });

                loading.SetProgressCount(0, uniqueRequests.Count);
                anyMediaFailed.value = true;

                ShowLoadingLogSignal.Send("Awaiting media loading");
                // Throws OperationCanceledException when cts is cancelled before the condition
                // holds.
                await UniTask.WaitUntil(
                    () => audioDownloadResult != null,
                    PlayerLoopTiming.Update,
                    cts.Token);

                // An audio error is logged and the launch continues, so steps may run without
                // preloaded speech.
                audioDownloadResult.MatchErr(err =>
                {
                    Debug.LogError("Predownload error: " + err);
                });

                // IsRunning reports true from here, and Finish does nothing while this flag is
                // false.
                isLaunched = true;
                _model.LightSetup(scenario.GetLocationKey());
                OnLaunch?.Invoke(scenario);

                _buttons.FindAndFillSurgeryToolsList(_surgery);
                loading.Hide();

                // Starts whatever step the freshly initialised context index points to, without
                // advancing it first.
                PrepareAction(false);

                _contextData.reportInfo.sTime = DateTime.Now;

                // The third argument is true here, while FetchAsync records the same scenario with
                // false.
                CaseCache.AddCachedScenario(scenario.id, _language.CurrentLanguage, true);
                return new SuccessCaseLoadStatus();
            }
            catch (OperationCanceledException)
            {
                // Only the wait and the steps after it run inside this try, so only a cancellation
                // during the media wait reaches this handler.
                Debug.Log("===> Download operation cancelled by USER");
                return new FailedLoadStatus(
                    "",
                    FailedLoadStatus.ErrorType.CancelledByUser);
            }
        }

        /// <summary>
        /// On desktop, every camera in the model is shown, the cursor is enabled and blocked, and
        /// the first-person controller is turned off.
        /// </summary>
        private static void PrepareCameras(GameObject model)
        {
            var cameras = model.GetComponentsInChildren<Camera>();

            if (!XRSettings.enabled)
            {
                foreach (var cam in cameras)
                {
                    cam.gameObject.SetActive(true);
                }

                ToggleCursorSignal.Send(true);
                ToggleCursorBlockSignal.Send(true);
                ToggleFpcSignal.Send(false);

                return;
            }

            // Under XR, a camera stays active only if it renders into a texture, and the rest are
            // disabled.
            foreach (var cam in cameras)
            {
                cam.gameObject.SetActive(cam.targetTexture != null);
            }
        }

        /// <summary>
        /// Builds the same request as the inline mapping in LaunchInternal. FetchAsync uses it so
        /// that both paths produce identical requests.
        /// </summary>
        private SpeechLoadRequest ToSpeechable(ManipulationRuntimeDataItem item) =>
            Speaker.SpeechLoadRequestFromCharacter(
                item.Description,
                _language.CurrentLanguage,
                item.GetCharacterType(),
                item.GetCharacterGender(_speaker.GetCharacterTypeGender));

        /// <summary>
        /// Returns an error result instead of throwing. A missing path key, a loader error and any
        /// exception, including cancellation, all come back as the error.
        /// </summary>
        private async UniTask<Res<List<ManipulationRuntimeDataItem>>> LoadRuntimeData(
            Dictionary<string, string> bookPaths,
            string scenarioId,
            CancellationToken token)
        {
            if (!bookPaths.TryGetValue("ManipulationRuntime", out var runtimePath))
            {
                return new Exception("'ManipulationRuntime' key not found on remote path config.");
            }

            try
            {
                // Pads to twelve characters: the id "42" becomes "000000000042", so the file is
                // <runtimePath>/000000000042/<languageCode>.json. An id longer than twelve
                // characters is used unchanged.
                var paddedId = scenarioId.PadLeft(12, '0');
                var source = JsonFileUpdateConfig.ForDb($"{runtimePath}/{paddedId}/{_language.CurrentLanguage.LanguageCode}.json");

                var getDataResult = await _singleTextFileLoader.LoadObject<Source.ListOf<ManipulationRuntimeDataItem>>(source, token);
                if (getDataResult.IsErr(out var e, out var report))
                {
                    return e;
                }

                return Res<List<ManipulationRuntimeDataItem>>.Ok(report);
            } catch (Exception e)
            {
                return e;
            }
        }

        public override bool IsRunning()
        {
            return isLaunched;
        }

        /// <summary>
        /// Set from the launch arguments. It decides both the report path in Finish and the route
        /// chosen by OpenMainMenu.
        /// </summary>
        public bool IsCurrentScenarioWasLaunchedInOlympiadMode { get; private set; }

        /// <summary>
        /// Matches compares this value with ScenarioType.ToString(), so only scenarios of type "1"
        /// are prefetched by this controller.
        /// </summary>
        public override IEnumerable<string> GetSupportedScenarioTypes()
        {
            return new[] { "1" };
        }

        /// <summary>
        /// Ends the run, releases the model and produces the report. Exceptions are not rethrown:
        /// they are logged, a warning is shown and the main menu opens.
        /// </summary>
        public override async UniTask Finish(bool isWithDebriefing, string critical = null, CancellationToken token = default)
        {
            // The signal goes out before the guards, so it is sent even when the call then returns
            // early.
            CaseControllerFinishedSignal.Send();

            if (_isFinishing)
            {
                return;
            }

            if (!isLaunched)
            {
                return;
            }

            // isLaunched is cleared right away, so a second Finish arriving during the awaits
            // below returns at the guard above.
            _isFinishing = true;
            isLaunched = false;
            IsLoading = true;

            try
            {
                loading.Show(TextData.Get(210));

                OnFinish?.Invoke();
                _bleController.DeactivateBraydenMonitor();
                Debug.Log($"[ManipulationController] Started finish for ID: {_currentScenario.id}");

                ToggleCursorBlockSignal.Send(false);
                Pause();

                // The mannequin is switched off before the model is cleaned and before the report
                // runs.
                await _bleController.SetMannequinState(MannequinState.Off);

                Debug.Log("[ManipulationController] Release addressable instance");

                ToggleFpcSignal.Send(true);
                _multiselect.ShowQuestionPanel(false);
                _buttons.ShowButtonLists(false);

                Debug.Log("[ManipulationController] Dispose existing objects");

                // The model is cleaned before reporting, and nothing after this point in Finish
                // reads _model.
                _model.Clean();
                _model = null;

                if (IsCurrentScenarioWasLaunchedInOlympiadMode)
                {
                    await ProcessReportOlympiad(critical);
                } else
                {
                    await ProcessReportDefault(isWithDebriefing, critical, token);
                }            

                Debug.Log("[ManipulationController] Set session data");

                _surgery.Clear();
                _surgery = null;

                Debug.Log("[ManipulationController] Successfully finished");
            } catch (Exception e)
            {
                // Reached also when reporting fails part way, in which case _surgery may be left
                // uncleared.
                Debug.LogError($"[Report generating exceptions] Can't finish scenario - unexpected exception. Check next logs...: {e}");

                loading.Hide();
                ShowWarningSignal.Send(new Warning1Config(TextData.Get(432)));

                OpenMainMenu();
            }            

            // Reset on both the success and failure paths, so a later launch can finish again.
            _isFinishing = false;

            // The mannequin choice is cleared, so the next run of this scenario does not use it
            // unless the user picks it again.
            if (_scenarioSelectorController.SelectedScenario != null)
            {
                _scenarioSelectorController.SelectedScenario.IsUserSelectedMannequin = false;
            }

            IsLoading = false;
        }

        /// <summary>
        /// Always builds the Primary report, including the mannequin cycles. The olympiad report
        /// signal goes out only when both a nonzero score and an image path came back.
        /// </summary>
        private async UniTask ProcessReportOlympiad(string critical)
        {
            var (score, imagePath) = await reportGenerator.Primary(
                    _currentScenario,
                    _contextData.reportInfo,
                    critical.IsCorrect(),
                    _braydenCycleResults,
                    _playfab.AuthData?.UserName);

            Debug.Log($"[ManipulationController] Init statistics controller (non awaitable)");
            UpdateStatisticsSignal.Send();

            Debug.Log($"[ManipulationController] Hide loading");

            if (score != 0 && imagePath != null)
            {
                OlympiadReportGenerateSignal.Send(_currentScenario.id, score, imagePath);
            }

            await _sceneLoader.InitStartScene();
            loading.Hide();

            OpenMainMenu();
        }

        /// <summary>
        /// Score stays 0 when no debriefing is requested, and that 0 is what
        /// TryShowMessageAboutCourse then receives.
        /// </summary>
        private async UniTask ProcessReportDefault(bool isWithDebriefing, string critical, CancellationToken token)
        {
            // Prof mode needs both the PROF_MODE key in PlayerPrefs and Exam mode.
            var profMode = PlayerPrefs.HasKey("PROF_MODE") && mode == CaseMode.Exam;

            var score = 0;
            if (isWithDebriefing)
            {
                var enabledAlgoGeneration = !SessionData.Get(SessionData.Key.UserSkippedDebriefing, false);
                var genAlgo = mode == CaseMode.Training && enabledAlgoGeneration;

                // The algorithm report is used only in Training mode, and only when the user has
                // not skipped debriefing. Every other case with debriefing uses the Primary report
                // and discards its image path.
                if (genAlgo)
                {
                    score = await reportGenerator.Algo(
                        _currentScenario,
                        _contextData.reportInfo,
                        critical.IsCorrect(),
                        _playfab.AuthData?.UserName);
                }
                else
                {
                    (score, _) = await reportGenerator.Primary(
                        _currentScenario,
                        _contextData.reportInfo, 
                        critical.IsCorrect(),
                        _braydenCycleResults,
                        _playfab.AuthData?.UserName);
                }

                Debug.Log($"[ManipulationController] Init statistics controller (non awaitable)");
                UpdateStatisticsSignal.Send();

                Debug.Log("[ManipulationController] Init debriefing controller");

                // The debriefing is initialised to match whichever report was just generated.
                if (genAlgo)
                {
                    _debriefingController.InitAlgo();
                }
                else
                {
                    var debriefingCritical = critical.IsCorrect() ? critical : Opt<string>.None();
                    _debriefingController.Init(mode, debriefingCritical, false);
                }
            }

            Debug.Log($"[ManipulationController] Hide loading");
            await _sceneLoader.InitStartScene();
            loading.Hide();

            // In prof mode the flow waits here for the examiner's confirmation, after the start
            // scene is ready and before any menu is shown.
            if (profMode)
            {
                Debug.Log($"[ManipulationController] Await prof pin modal");
                await ExaminatorAwaiter.WaitConfirmation(token);
            }

            // The debriefing popup is shown only if the controller actually initialised. Otherwise
            // the user lands on the main menu as if no debriefing had been requested.
            if (isWithDebriefing)
            {
                if (!_debriefingController.isInit)
                {
                    OpenMainMenu();
                }
                else
                {
                    MainMenuShowPopupSignal.Send(MainMenuPopupId.Debriefing);
                }
            }
            else
            {
                OpenMainMenu();
            }

            TryShowMessageAboutCourse(score);
        }

        /// <summary>
        /// Defaults to the scenario selector. Olympiad runs started from the tutorial go to the
        /// tutorial selector, and other runs go to course results when exam criteria are stored in
        /// the session.
        /// </summary>
        private void OpenMainMenu()
        {
            var route = MainMenuModuleId.ScenarioSelector;

            if (IsCurrentScenarioWasLaunchedInOlympiadMode)
            {
                if (SessionData.Get(SessionData.Key.LaunchedFromTutorialFlag, false))
                {
                    route = MainMenuModuleId.TutorialModuleSelector;
                }
            }
            else
            {
                if (SessionData.Get<Opt<(int, double)>>(SessionData.Key.ExamManipulationCurrentMetCriteriaPrefName).IsSome())
                {
                    route = MainMenuModuleId.CourseTestResult;
                }
            }

            MainMenuShowModuleSignal.Send(route);
        }

        /// <summary>
        /// Does nothing unless exam criteria are stored in the session. The text id for the
        /// scenario name is 207 plus the stored index.
        /// </summary>
        private void TryShowMessageAboutCourse(double scenarioScore)
        {
            if (!SessionData.Get<Opt<(int, double)>>(SessionData.Key.ExamManipulationCurrentMetCriteriaPrefName).IsSome(out var t))
            {
                return;
            }

            var (metCriteriaIndex, metCriteriaPercentage) = t;

            // In Training, any score of at least 1.0 counts as a pass, and the stored percentage
            // is used only in the message text.
            if (mode == CaseMode.Training)
            {
                if (scenarioScore >= 1.0d)
                {
                    // With index 2 and a percentage of 85.7, the name comes from TextData 209 and
                    // "#" becomes "85", because the cast truncates.
                    var repeatedScenarioName = TextData.Get(207 + metCriteriaIndex).ToUpper();
                        var percentageText = ((int)metCriteriaPercentage).ToString();

                    var updatedMarkText = TextData.Get(588)
                        .Replace("@", repeatedScenarioName)
                        .Replace("#", percentageText);

                    ShowWarningSignal.Send(new Warning1Config(updatedMarkText));
                }
                else
                {
                    ShowWarningSignal.Send(new Warning1Config(TextData.Get(591)));
                }
            }
            else
            {
                // In other modes the score is compared with the stored percentage, and a message
                // appears only when the score falls short of it.
                if (scenarioScore >= metCriteriaPercentage)
                {
                    return;
                }

                var passedScenarioName = TextData.Get(207 + metCriteriaIndex).ToUpper();
                var updatedMarkText = TextData.Get(589).Replace("@", passedScenarioName);

                ShowWarningSignal.Send(new Warning1Config(updatedMarkText));
            }
        }

        public void OnAnimationTick(float time)
        {
        }

        public PlayableDirector GetPlayable()
        {
            return playable;
        }

        public double GetAnimationEndTime()
        {
            return _contextData.animEndTime;
        }

        /// <summary>
        /// False while no playable exists or the context is paused, for example during a mannequin
        /// step, which calls Pause.
        /// </summary>
        public bool CanPlayAnimation()
        {
            return !(playable == null || _contextData.isPaused);
        }

        /// <summary>
        /// Called when a timeline step ends. With maxSteps 5, index 3 moves on to step 4, while
        /// index 4 finishes the run.
        /// </summary>
        public UniTask OnAnimationFinished()
        {
            _contextData.isFinished = true;

            if (_contextData.currentActionIndex + 1 < _contextData.maxSteps)
            {
                PrepareAction(true);
            }
            else
            {
                Finish(true).Forget();
            }

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Passes through to the buttons component. The controller keeps no state for the cycle
        /// button.
        /// </summary>
        public void CreateCycleButton(string actionButtonName, string stopButtonName, Action onActionPressed, Action onStopPressed)
        {
            _buttons.CreateCycleButton(actionButtonName, stopButtonName, onActionPressed, onStopPressed);
        }

        /// <summary>
        /// Cleanup runs before the range check, so tools unlock and multiselect colours reset even
        /// when the index has run off the end.
        /// </summary>
        private void PrepareAction(bool fastForwardActionIndex = false)
        {
            if (fastForwardActionIndex && _contextData != null)
            {
                _contextData.currentActionIndex++;
            }

            _surgery?.UnlockSurgeryTools();
            _multiselect?.ResetColors();

            if (IsTimelineOutOfRange())
            {
                return;
            }

            _buttons?.ResetExistingButtons();
            _multiselect?.ResetExistingToggles();

            StartAction();
        }

        /// <summary>
        /// Past the end, this calls Finish and reports true. Below zero it only hides the button
        /// lists. In both cases the caller skips StartAction.
        /// </summary>
        private bool IsTimelineOutOfRange()
        {
            if (_contextData.currentActionIndex >= _contextData.maxSteps)
            {
                Finish(true).Forget();
                return true;
            }

            if (_contextData.currentActionIndex < 0)
            {
                _buttons.ShowButtonLists(false);
                return true;
            }

            return false;
        }

        private void GoToNextAction()
        {
            // On a correct mannequin result the index advances past every following step whose
            // ActionLabel differs (trimmed, case-insensitive) from the mannequin step's label,
            // stopping at the next step with the same label. If none is found, the index runs to
            // the end of _runtimeData and the session is finished.
            if (_lastActionLabel.IsCorrect())
            {
                _contextData.currentActionIndex++;
                // Stops the recursion once the index passes the last step and finishes the
                // session.
                if (_runtimeData.Count <= _contextData.currentActionIndex)
                {
                    Finish(true).Forget();
                    return;
                }

                // A null label is treated as empty so that Trim below cannot throw.
                var actionLabel = _runtimeData[_contextData.currentActionIndex].ActionLabel ?? string.Empty;
                if (!string.Equals(_lastActionLabel.Trim(), actionLabel.Trim(), StringComparison.CurrentCultureIgnoreCase))
                {
                    GoToNextAction();
                }
                else
                {
                    PrepareAction();
                }
            }
            else
            {
                PrepareAction(true);
                PrepareAction(true);
            }
        }

        /// <summary>
        /// Chooses the step's input path. Every step except a mannequin step also sets the speaker
        /// voice, speaks the description and locks the surgery tools.
        /// </summary>
        private void StartAction()
        {
            var action = _runtimeData[_contextData.currentActionIndex];
            OnActionChanged?.Invoke(action);

            _buttons.Prepare();

            // A mannequin step needs all three flags: allowed by the step, allowed (or required) by
            // the scenario, and chosen by the user. Otherwise the step falls back to its normal input
            // type.
            if (action.IsCanUseMannequin 
                && (_currentScenario.IsCanUseMannequin || _currentScenario.IsMustUseMannequin)
                && _currentScenario.IsUserSelectedMannequin)
            {
                // Stored so that GoToNextAction can find the next step with the same label.
                _lastActionLabel = action.ActionLabel;
                Pause();
                // The step count comes from the step, GoToNextAction runs when the monitor
                // completes, and SaveBraydenResults receives the cycles recorded for this step.
                _bleController.ActivateBraydenMonitor(action.BleCyclesCount, () => GoToNextAction(), SaveBraydenResults).Forget();
            } else
            {
                if (action.IsNarrative)
                {
                    StartTimelineAction();
                }
                else if (action.IsMultiselect)
                {
                    // A completed multiselect advances the index, while its error callback ends
                    // the run with that text as the critical reason.
                    _multiselect.ParseMultiselect(action, mode, _model, () =>
                    {
                        PrepareAction(true);
                    },
                    _contextData, errorText =>
                    {
                        Finish(true, errorText).Forget();
                    });

                    // During a multiselect step, a click on any shown surgery tool is recorded as
                    // a mistake.
                    _surgery.CheckAndShowClickableSurgeryTools(mode, button => { RecordMistake(button).Forget(); });
                }
                else
                {
                    // A correct answer, a wrong answer and a critical error each go through their
                    // own callback. The first two advance the step inside RecordCorrect or
                    // RecordMistake.
                    _buttons.ParseButtons(action, mode, _surgery, _model,
                        b => { RecordCorrect(b).Forget(); },
                        b => { RecordMistake(b).Forget(); },
                        errorText =>
                        {
                            Finish(true, errorText).Forget();
                        });
                }

                // The voice is set before speaking so that the preloaded clip for this character
                // type is the one that plays.
                var characterType = action.GetCharacterType();
                _speaker.SetCharacterTypeGender(
                    characterType, 
                    action.GetCharacterGender(_speaker.GetCharacterTypeGender));

                _speaker.SpeakPreloaded(action.Description, characterType).Forget();
                _surgery.LockSurgeryTools();
            }
        }

        /// <summary>
        /// Results are appended, not replaced, so the report sees the cycles from every mannequin
        /// step of the run.
        /// </summary>
        private void SaveBraydenResults(List<BraydenCycle> currentCycleResults)
        {
            _braydenCycleResults.AddRange(currentCycleResults);
        }

        /// <summary>
        /// Moves the playable to where the previous animated step ended and plays this step's
        /// control instruction. Exceptions are logged and not rethrown, so a failed step can leave
        /// the run paused here.
        /// </summary>
        private void StartTimelineAction()
        {
            Debug.Log($"[ManipulationControllerAction] Start TimeLineAction...");

            try
            {
                // Any instruction from the previous step is cleaned before a new one is generated.
                _currentInstruction?.Clean();

                if (_contextData.currentActionIndex >= _contextData.maxSteps || _contextData.currentActionIndex < 0)
                {
                    Debug.Log($"[ManipulationControllerAction] Return from timeline");
                    return;
                }

               
                _buttons.ShowButtonLists(false);

                Debug.Log($"[ManipulationControllerAction] Get currentAction");
                var action = _runtimeData[_contextData.currentActionIndex];
                
                Debug.Log($"[ManipulationControllerAction] Get startTime");
                var startTime = GetStartTimeByPreviousAction(_contextData.currentActionIndex);
                var endTime = action.AnimationEndTime;

                Debug.Log($"[ManipulationControllerAction] Checking actionIndex and startTime");
                // When no earlier step has a positive end time, the loop reads the end times at
                // index-2, index-3 and so on down to index 1, stopping at the first nonzero value.
                // For index 5 it reads indices 3, 2 and 1.
                if (_contextData.currentActionIndex != 0 && startTime == 0)
                {
                    var i = 2;
                    while (startTime == 0)
                    {
                        if (_contextData.currentActionIndex <= i)
                        {
                            break;
                        }

                        startTime = _runtimeData[_contextData.currentActionIndex - i].AnimationEndTime;

                        i++;
                    }
                }

                Debug.Log($"[ManipulationControllerAction] Set initial data -> heading, startTime, endTime");

                // Without a playable the start time is not applied, but the instruction is still
                // generated.
                if (playable != null)
                {
                    playable.time = startTime;
                }

                if (_contextData == null)
                {
                    return;
                }

                // GetAnimationEndTime reports this value, and clearing the pause re-enables
                // CanPlayAnimation.
                _contextData.animEndTime = endTime;
                _contextData.isPaused = false;

                Debug.Log($"[ManipulationControllerAction] Generate ControlInstruction");

                // Generate ControlInstruction to start the playable and speak... 
                _currentInstruction = ControlInstruction.Generate(this, action.Control, action.ControlText, _speaker);
                // The instruction runs fire-and-forget, and the step ends through
                // OnAnimationFinished.
                _currentInstruction.Play().Forget();

                Debug.Log($"[ManipulationControllerAction] Successful start TimeLine");
            } catch (Exception e)
            {
                Debug.LogError($"[ManipulationControllerAction] Unexpected exception when StartTimeLineAction...\n{e}");
            }
        }

        
        /// <summary>
        /// Returns the end time of the nearest earlier step whose end time is positive. With end
        /// times [2.5, 0, 0] and index 3, indices 2 and 1 are skipped and 2.5 is returned. Index 0,
        /// or no positive value, gives 0.
        /// </summary>
        private float GetStartTimeByPreviousAction(int actionIndex)
        {
            if (actionIndex == 0)
            {
                return 0f;
            }

            var previousAnimEndTime = 0f;

            for (var i = actionIndex - 1; i >= 0; i--)
            {
                var previousAction = _runtimeData[i];
                if (previousAction.AnimationEndTime <= 0) {
                    continue;
                }
                previousAnimEndTime = previousAction.AnimationEndTime;
                break;
            }

            return previousAnimEndTime;
        }

        /// <summary>
        /// Does nothing when already paused, so the first saved pauseTime is kept.
        /// </summary>
        private void Pause()
        {
            if (_contextData.isPaused)
            {
                return;
            }

            if (playable != null)
            {
                _contextData.pauseTime = playable.time;
                playable.Pause();
            }
            _speaker.PauseSpeaking();
            _contextData.isPaused = true;

            // Pausing frees the surgery tools, matching the lock that StartAction applies to
            // non-mannequin steps.
            _surgery.UnlockSurgeryTools();
        }

        public void ChangeActionBack()
        {
            ChangeAction(false).Forget();
        }

        public void ChangeActionForward()
        {
            ChangeAction(true).Forget();
        }

        /// <summary>
        /// Steps one action back or forward, with pause and finish marking first. Stepping forward
        /// past the last step ends the run through the range check in PrepareAction.
        /// </summary>
        private async UniTaskVoid ChangeAction(bool forward)
        {
            Pause();
            _contextData.isFinished = true;

            // Going back from step 0 restarts step 0 instead of making the index negative.
            if (_contextData.currentActionIndex == 0 && !forward)
            {
                // if on index 0 and try to move backwards, so do nothing
                PrepareAction();
                return;
            }

            _contextData.currentActionIndex = forward
                ? _contextData.currentActionIndex + 1
                : _contextData.currentActionIndex - 1;

            PrepareAction();

            // Yields once after the step has started.
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);
        }

        /// <summary>
        /// Marks the current step as correct unless it already holds -1, so a step with an earlier
        /// mistake stays recorded as wrong.
        /// </summary>
        private async UniTaskVoid RecordCorrect(Button btn)
        {
            if (_contextData.reportInfo.answers[_contextData.currentActionIndex] != -1)
            {
                _contextData.SetActionAnswerValue(1);
            }

            // A null button still records the answer but returns before the step advances.
            if (btn == null)
            {
                return;
            }

            // Exam mode gives no correctness feedback. The highlight uses a zero delay, and the
            // button list is picked by the same tag, name and parent rules used in RecordMistake.
            if (mode != CaseMode.Exam)
            {
                _correctnessIndicator.Correct().Forget();

                if (btn.tag.Equals("Button"))
                {
                    await _buttons.BlockButtonsAndHighlightCorrectAnswerButton((int)ManipulationButtonsBase.ButtonsListType.Default,
                        0f);
                }
                else
                {
                    if (btn.name.Contains("ButtonL") || btn.name.Contains("ButtonR"))
                    {
                        await _buttons.BlockButtonsAndHighlightCorrectAnswerButton(
                            (int)ManipulationButtonsBase.ButtonsListType.SpecialTriangleSide, 0f);
                    }
                    else
                    {
                        var isWide = btn.transform.parent.name.Equals("Triangle");
                        await _buttons.BlockButtonsAndHighlightCorrectAnswerButton(
                            isWide ? (int)ManipulationButtonsBase.ButtonsListType.WideTriangle : (int)ManipulationButtonsBase.ButtonsListType.Default, 0f);
                    }
                }
            }

            // The index advances only after the highlight has been awaited.
            PrepareAction(true);
        }

        /// <summary>
        /// Records -1 for the current step in every mode. A critical value ends the run, and
        /// otherwise the index advances.
        /// </summary>
        private async UniTaskVoid RecordMistake(Button btn, string critical = null)
        {
            _contextData?.SetActionAnswerValue(-1);

            if (btn == null)
            {
                return;
            }

            // Visual feedback appears only in Learning mode. In other modes the mistake is
            // recorded silently.
            if (mode == CaseMode.Learning)
            {
                _correctnessIndicator.Incorrect().Forget();
                var image = btn.image;

                if (image != null)
                {
                    // The original colour is saved so that it can be restored once the highlight
                    // has been awaited.
                    var prevColor = image.color;
                    if (btn.tag.Equals("Button"))
                    {
                        image.color = _wrongColors[0];
                        await _buttons.BlockButtonsAndHighlightCorrectAnswerButton((int)ManipulationButtonsBase.ButtonsListType.Default, 0.5f);
                    }
                    else
                    {
                        if (btn.name.Contains("ButtonL") || btn.name.Contains("ButtonR"))
                        {
                            image.color = _wrongColors[2];
                            await _buttons.BlockButtonsAndHighlightCorrectAnswerButton(
                                (int)ManipulationButtonsBase.ButtonsListType.SpecialTriangleSide, 0.5f);
                        }
                        else
                        {
                            var isWide = btn.transform.parent.name.Equals("Triangle");
                            image.color = isWide ? _wrongColors[1] : _wrongColors[0];
                            await _buttons.BlockButtonsAndHighlightCorrectAnswerButton(
                                isWide ? (int)ManipulationButtonsBase.ButtonsListType.WideTriangle : (int)ManipulationButtonsBase.ButtonsListType.Default, 0.5f);
                        }
                    }
                    // Restored after the 0.5-second highlight, so the wrong colour shows only
                    // during that wait.
                    image.color = prevColor;
                }
            }

            if (critical.IsCorrect())
            {
                Finish(true, critical).Forget();
            }
            else
            {
                PrepareAction(true);
            }
        }

        /// <summary>
        /// Accepts only scenario-selector cases whose type is listed in GetSupportedScenarioTypes.
        /// </summary>
        public bool Matches(Case @case) {
            return @case is ScenarioSelectorData s 
                && GetSupportedScenarioTypes().Contains(s.ScenarioType.ToString());
        }

        /// <summary>
        /// Runs the launch loading steps without touching any run state. It stops at the first
        /// failure and returns that error.
        /// </summary>
        public async UniTask<Res> FetchAsync(Case @case, CancellationToken cancellationToken) {
            if (!Matches(@case))
            {
                return "Unsupported case";
            }

            var scenario = (ScenarioSelectorData)@case;

            var preloadLocationAndModel = await PrefetchSceneAndModel(
                scenario.GetLocationKey(),
                scenario.GetModelKey(),
                cancellationToken);
            if (preloadLocationAndModel.IsErr(out var e))
            {
                return e;
            }

            var getRuntimeDataResult = await LoadRuntimeData(
                        _titleData.S3Config.BooksConfig.GetBooksCurrentPath(),
                        scenario.id,
                        cancellationToken);
            if (getRuntimeDataResult.IsErr(out var e2, out var runtimeData))
            {
                return e2;
            }

            // The deduplication matches LaunchInternal, so the prefetched clips are the same ones
            // that launch requests.
            var uniqueRequests = runtimeData
                .Where(i => !string.IsNullOrWhiteSpace(i.Description))
                .GroupBy(i => (i.Description, i.VoiceType))
                .Select(g => g.First())
                .Select(ToSpeechable)
                .ToList();

            // Runs with no per-file or progress callbacks, because no loading screen is involved.
            var audioPreloadResult = await _speaker.PreloadSpeech(uniqueRequests, null, null, cancellationToken);
            if (audioPreloadResult.IsErr(out var e3))
            {
                return e3;
            }

            // The flag is false here, while LaunchInternal passes true for the same scenario.
            CaseCache.AddCachedScenario(scenario.id, _language.CurrentLanguage, false);

            return Res.Ok();
        }
    }
}
