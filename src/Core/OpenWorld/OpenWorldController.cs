/*
 * Runs one open-world manipulation scenario: Launch loads the scenario's book steps, preloads
 * narrator speech for their descriptions, loads the location and model, then starts stepping
 * through the steps. The shared _contextData holds the current step index, step count, pause
 * state, animation end time and per-step answers, and every step method reads or moves that index.
 * Animation steps play a slice of the model's timeline by hand and move on once narration ends,
 * while single-answer steps attach interactable objects whose choices come back through
 * DoButtonAction. Finish scores the run, sets up debriefing, releases the model and returns to the
 * main menu. Launch must complete before any step method runs, because it fills _complexActions
 * and _playable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Api.Tts;
using Core.Blackout;
using Core.Books;
using Core.Books.V2;
using Core.Bluetooth;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Cycle;
using Core.Common;
using Core.Manipulation;
using Core.Miscellaneous;
using Core.PF;
using Core.PlayerManager;
using Core.ScenarioSelector;
using Core.Selector;
using Core.Signals;
using Core.SpeechKit;
using Core.Statistics;
using Core.Debriefing;
using UnityEngine.AddressableAssets;
using Zenject;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Core.OpenWorld
{
    /// <summary>
    /// Subclasses supply the view type, the PostLaunch and PostFinish hooks and the way
    /// interactable objects are attached to snap points, and may override the Post* hooks that run
    /// around step changes.
    /// </summary>
    public abstract class OpenWorldController<T> : ScenarioControllerBase where T : OpenWorldView
    {
        [Inject] private BookDatabase _bookDatabase;
        [Inject] private DbRef _dbRef;
        [Inject] private IBlackout _blackout;
        [Inject] private Speaker _speaker;
        [Inject] private StatisticsManager _statisticsManager;
        [Inject] private PlayfabService _playfab;
        [Inject] protected IPlayerManager PlayerManager;
        [Inject] private IScenarioSelectorController _scenarioSelectorController;
        [Inject] private DebriefingController _debriefingController;
        [Inject] private Language _language;
        /// <summary>
        /// Assigned in the inspector; Finish uses it to build either the Algo report or the Primary
        /// report.
        /// </summary>
        [SerializeField] private ManipulationReportGenerator reportGenerator;

        /// <summary>
        /// Set only once speech, model and lighting are ready, and cleared by Finish; IsRunning
        /// returns it, so step callbacks stop once a finish clears it.
        /// </summary>
        [HideInInspector] public bool isLaunched;
        /// <summary>
        /// Set at the start of a launch and rolled back on every failed or cancelled launch.
        /// </summary>
        [HideInInspector] public bool isStarted;
        /// <summary>
        /// Taken from the same GameObject in Awake; Awake throws if it is missing.
        /// </summary>
        [HideInInspector] public T view;

        /// <summary>
        /// Created once in Awake and re-initialised per launch in SetupScenarioData with the
        /// scenario id, step count and mode.
        /// </summary>
        private ContextData<ManipulationScenario> _contextData;
        protected abstract void PostLaunch();
        protected abstract void PostFinish();
        /// <summary>
        /// Picks the first model camera that renders to the screen rather than to a texture; it may
        /// be read only between SetupFromModel and the point in Finish that clears _modelCameras.
        /// </summary>
        protected Transform ModelCameraTrans => _modelCameras.FirstOrDefault(x => x.targetTexture == null)?.transform;
        protected Transform CharacterCtrlTrans => PlayerManager.GetCamera()?.transform;
        private UnityEngine.Playables.PlayableDirector _playable;

        /// <summary>
        /// Both arrays are collected from the loaded model, including inactive children, and nulled
        /// again by Finish.
        /// </summary>
        private Camera[] _modelCameras;
        private Transform[] _assetChildren;

        /// <summary>
        /// One entry per book step, in book order, so the list index matches
        /// _contextData.currentActionIndex.
        /// </summary>
        private List<OpenWorldScenarioStep> _complexActions;
        protected CaseMode _mode;

        private GameObject _model;
        protected ScenarioSelectorData CurrentScenario;

        public override bool IsRunning()
        {
            return isLaunched;
        }

        /// <summary>
        /// This controller claims only the scenario type string "2" from the selector.
        /// </summary>
        public override IEnumerable<string> GetSupportedScenarioTypes()
        {
            return new[] { "2" };
        }

        /// <summary>
        /// Registers with the selector so that scenarios of the supported type are routed here.
        /// </summary>
        protected virtual void Awake()
        {
            _scenarioSelectorController.AddScenarioController(this);

            _contextData = new ContextData<ManipulationScenario>();

            view = GetComponent<T>();

            if (view == null) throw new Exception("OpenWorldController: view is null");
        }

        /// <summary>
        /// IsLoading is reset in finally, so it clears whether the launch succeeds, fails, is
        /// cancelled or throws.
        /// </summary>
        public override async UniTask<ICaseLoadStatus> Launch(ScenarioSelectorData scenario, CaseMode launchingMode, ArrayList args)
        {
            IsLoading = true;
            try
            {
                var result = await LaunchInternal(scenario, launchingMode);
                return result;
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async UniTask<ICaseLoadStatus> LaunchInternal(ScenarioSelectorData scenario, CaseMode launchingMode)
        {
            Debug.Log($"[Launcher] Started OpenWorld scenario -> ID: {scenario.id} Name: {scenario.name}.");
            // Stores a readable summary of scenario id, name and mode in the session score entry.
            SessionData.Set(SessionData.Key.Score, $"OPENWORLD - ID: {scenario.id} | Name: {scenario.name} | Mode: {launchingMode}");

            ShowLoadingLogSignal.Send("Launching");
            CurrentScenario = scenario;
            _mode = launchingMode;
            isStarted = true;
            // Cleared so that step navigation accepts input in the new run.
            _changingAction = false;

            // On a bad step definition the launch stops here, before any download or model load
            // starts.
            var scenarioData = SetupScenarioData(scenario);

            if (scenarioData.IsErr(out var err))
            {
                isStarted = false;
                return new FailedLoadStatus(err.Message, FailedLoadStatus.ErrorType.Local);
            }

            _speaker.SetCharacterTypeGender(CharacterType.Narrator, CharacterGender.Male);

            // ToHashSet removes repeated descriptions, so three steps sharing one narration text
            // produce a single speech request.
            var allSpeechActions = _complexActions
                .Select(action => action.Description)
                .Where(description => !string.IsNullOrEmpty(description))
                .ToHashSet()
                .Select((string description) => Speaker.SpeechLoadRequestFromCharacter(
                    description,
                    _language.CurrentLanguage,
                    CharacterType.Narrator,
                    CharacterGender.Male
                )).ToList();

            // Kept apart from the later token so that both a failed model load and the cancel
            // button can stop the speech download.
            var downloadAudioCts = new CancellationTokenSource();
            var audioDownloadResult = await _speaker.PreloadSpeech(
                allSpeechActions,
                (audioHash) => ShowLoadingLogSignal.Send($"Media loaded: {audioHash}"),
                (progressPercentage) => loading.SetProgress("", progressPercentage),
                downloadAudioCts.Token
            );

            ShowLoadingLogSignal.Send("Preparing graphics");
            // Location and model keys both come from the selector data; any FailedLoadStatus is
            // returned as it is after the download is cancelled.
            var modelLoadStatus = await LoadSceneAndModel(scenario.GetLocationKey(), scenario.GetModelKey());

            if (modelLoadStatus is FailedLoadStatus failedLoadStatus)
            {
                isStarted = false;
                downloadAudioCts.Cancel();
                return failedLoadStatus;
            }

            // Any status that is not a failure is taken to be a model success here.
            _model = (modelLoadStatus as SuccessModelLoadStatus).Model;

            // Guards the rest of the launch; any await below that sees it cancelled throws into
            // the catch at the end.
            var cts = new CancellationTokenSource();

            async UniTask awaitResult()
            {
                loading.SetProgressCount(0, allSpeechActions.Count);
                ShowLoadingLogSignal.Send("Awaiting media loading");
                await UniTask.WaitUntil(() => audioDownloadResult != null, cancellationToken: cts.Token);
            }

            loading.SetTitle(TextData.Get(420));
            // The cancel button stops both the remaining launch steps and any running speech
            // download.
            loading.SetCancelButton(() =>
            {
                cts.Cancel();
                downloadAudioCts.Cancel();
            });

            try
            {
                await awaitResult();

                //Actions which can conflict or of type UniTask must be placed above
                audioDownloadResult.MatchErr((err) => Debug.LogError($"Predownload error: {err}"));

                // SetupFromModel must run first, because LightSetup reads _assetChildren and
                // returns without lighting while that array is null.
                SetupFromModel();
                LightSetup(scenario.GetLocationKey());

                // isLaunched is raised before PostLaunch, so a subclass hook already sees the
                // controller as running.
                isLaunched = true;
                PostLaunch();

                // A 400 ms unscaled pause that the cancel button can still interrupt.
                await UniTask.Delay(400, ignoreTimeScale: true, cancellationToken: cts.Token);

                // The first step is started without awaiting it, so a SingleAnswer step places its
                // buttons and an Animation step starts playing while the blackout is shown and
                // then hidden.
                InitAction(cts.Token).Forget();
                (await _blackout.ShowAndGetHideTask()).FireOperation();

                // Start time for the report; Finish reads reportInfo when it builds the result.
                _contextData.reportInfo.sTime = DateTime.Now;

                CaseCache.AddCachedScenario(scenario.id, _language.CurrentLanguage, true);

                return new SuccessCaseLoadStatus();
            }
            catch (OperationCanceledException)
            {
                if (_model != null) { Addressables.ReleaseInstance(_model); }
                _model = null;
                isLaunched = false;
                isStarted = false;
                return new FailedLoadStatus("", FailedLoadStatus.ErrorType.Cancelled);
            }
        }

        /// <summary>
        /// The manipulation id comes from the model key with "DM" removed, up to the first
        /// underscore: "DM105_Room" gives "105". Book steps with that ManipulationId are kept in
        /// book order. Each one's position is passed into its step object, and an ArgumentException
        /// from any step becomes the returned error.
        /// </summary>
        private Res SetupScenarioData(ScenarioSelectorData scenario)
        {
            var scenarioActions = _bookDatabase.CoursesCallarix.manipulationScenarios;
            var scenarioId = scenario.GetModelKey().Replace("DM", "").Split('_')[0];
            var steps = scenarioActions.Where(action => action.ManipulationId == scenarioId).ToList();
            _complexActions = new List<OpenWorldScenarioStep>();

            for (int i = 0; i < steps.Count; i++)
            {
                try
                {
                    _complexActions.Add(new OpenWorldScenarioStep(steps[i], i));
                }
                catch (ArgumentException e)
                {
                    return e;
                }
            }

            // The step count given here becomes maxSteps, which bounds every index check in
            // InitAction, StartProcess and OnProcessFinished.
            _contextData.Init(scenario.id, steps.Count, _mode);
            _contextData.reportInfo.items = steps;
            _contextData.reportInfo.specializationIds = scenario.specializationIds;

            return Res.Ok();
        }

        private void SetupFromModel()
        {
            _modelCameras = _model.GetComponentsInChildren<Camera>(true);
            _assetChildren = _model.GetComponentsInChildren<Transform>(true);

            // Tells zoom listeners that a new model is in place.
            Supyrb.Signals.Get<SetupZoomSignal>().Dispatch(nameof(SetupFromModel));

            //set only one AudioListener
            var listeners = _model.transform.GetComponentsInChildren<AudioListener>(true);
            // The loop starts at 1, so the first AudioListener found is kept and every other one
            // in the model is destroyed.
            for (int i = 1; i < listeners.Length; i++)
            {
                Destroy(listeners[i]);
            }

            _playable = _model.GetComponentInChildren<PlayableDirector>();
            // Autoplay is turned off and the director paused, so the timeline moves only when
            // AnimationPlayer advances it.
            _playable.playOnAwake = false;
            _playable.Pause();

            // Hides the model's screen camera; the player's camera from the player manager is what
            // the user sees.
            ModelCameraTrans.gameObject.SetActive(false);
        }

        /// <summary>
        /// Passes the location key and the model child named "Camera" (null if there is none) to
        /// the lighting listeners.
        /// </summary>
        private void LightSetup(string location)
        {
            if (_assetChildren == null) return;

            var cameraTransform = _assetChildren.FirstOrDefault(x => x.name == "Camera");

            Supyrb.Signals.Get<LightSetupSignal>().Dispatch(location, cameraTransform);
        }

        public override async UniTask Finish(bool isWithDebriefing = true, string critical = null, CancellationToken token = default)
        {
            IsLoading = true;
            // Dispatched on every call, including the repeated calls the guard below returns from.
            Supyrb.Signals.Get<CaseControllerFinishedSignal>().Dispatch(nameof(Finish));

            try
            {
                Debug.Log("[OpenWorldController] Started finish for ID: " + CurrentScenario.id);

                loading.Show(TextData.Get(210));
                Debug.Log("[OpenWorldController] Remove interactable objects");
                // Interactables and the heading are cleared before the guard, so even a repeated
                // call leaves the scene with no interactable objects and an empty heading.
                RemoveInteractableObjects();
                view.SetActionName(string.Empty);

                // This guard makes repeated Finish calls return after the cleanup above. It runs
                // only once per scenario, because the flag is cleared only when a finish ends.
                if (_isFinishing)
                {
                    return;
                }

                _isFinishing = true;

                Debug.Log("[OpenWorldController] Set session data");

                // When no scenario is launched, only the finishing flag is cleared and nothing is
                // released or navigated.
                if (isLaunched)
                {
                    Supyrb.Signals.Get<ToggleCursorBlockSignal>().Dispatch(false);
                    Pause();

                    int failedNumber = 0;
                    // Read before the flags and scene are reset; it is true only when a PROF_MODE
                    // key exists in PlayerPrefs and the run is an exam.
                    var isProfModeScen = PlayerPrefs.HasKey("PROF_MODE") && _mode == CaseMode.Exam;

                    if (isWithDebriefing)
                    {
                        var isExam = SessionData.Get(SessionData.Key.IsModeResetStatistics, false);
                        // The Algo report is used only in Algo mode while the session
                        // reset-statistics flag is false; every other case uses the Primary
                        // report, whose first tuple item becomes failedNumber.
                        var isAlgo = _mode == CaseMode.Algo && !isExam;
                        if (isAlgo)
                        {
                            failedNumber = await reportGenerator.Algo(CurrentScenario, _contextData.reportInfo, critical.IsCorrect(), _playfab.AuthData?.UserName);
                        }
                        else
                        {
                            var results = await reportGenerator.Primary(CurrentScenario, _contextData.reportInfo, critical.IsCorrect(), null, _playfab.AuthData?.UserName);
                            failedNumber = results.Item1;
                        }
                        // Statistics listeners update after the report is written and before
                        // debriefing is prepared.
                        Supyrb.Signals.Get<UpdateStatisticsSignal>().Dispatch(nameof(Finish));
                        if (isAlgo)
                        {
                            _debriefingController.InitAlgo();
                        }
                        else
                        {
                            _debriefingController.Init(_mode, Opt<string>.None(), false);
                        }
                    }

                    Debug.Log("[OpenWorldController] Release addressables");

                    if (_model != null) { Addressables.ReleaseInstance(_model); }
                    
                    // Dispatches the first-person toggle signal with true once the model is
                    // released.
                    Supyrb.Signals.Get<OpenWorldToggleFpcSignal>().Dispatch(true);

                    Debug.Log("[OpenWorldController] Deactivate view controls");

                    Debug.Log("[OpenWorldController] Dispose data");
                    _modelCameras = null;
                    // With these nulled, ModelCameraTrans cannot be read again, and LightSetup
                    // returns early until the next launch.
                    _assetChildren = null;

                    // PostFinish runs while the old scene is still loaded, before the flags are
                    // cleared and the start scene is initialised.
                    PostFinish();
                    isLaunched = false;
                    isStarted = false;
                    await _sceneLoader.InitStartScene();

                    Debug.Log("[OpenWorldController] Activate blackout");
                    // The blackout covers the screen while the loading panel is hidden, and its
                    // hide operation is fired only afterwards.
                    var blackoutSignals = await _blackout.ShowAndGetHideTask();

                    Debug.Log("[OpenWorldController] Hide loading");
                    loading.Hide();

                    Debug.Log("[OpenWorldController] Hide blackout");
                    blackoutSignals.FireOperation();

                    if (isProfModeScen)
                    {
                        Debug.Log("[OpenWorldController] Await prof pin modal");
                        // In the prof-mode exam case, menu navigation waits on the caller's token
                        // confirmation.
                        await token.WaitConfirmation();
                    }

                    if (isWithDebriefing)
                    {
                        // The debriefing popup opens only when the debriefing controller reports
                        // it was initialised; otherwise the menu module is shown instead.
                        if (_debriefingController.isInit)
                        {
                            Supyrb.Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.Debriefing);
                        }
                        else
                        {
                            GoToScenarioSelectorOrComplexCourseSelector();
                        }
                    }
                    else
                    {
                        GoToScenarioSelectorOrComplexCourseSelector();
                    }
                    _isFinishing = false;

                    Debug.Log("[OpenWorldController] Successfully finished");

                    // The report's returned number is passed on as the score that is compared
                    // against the course thresholds.
                    ShowMessageAboutCourse(failedNumber);
                }
                else
                {
                    _isFinishing = false;
                }
            }
            catch (Exception e)
            {
                _isFinishing = false;
                Debug.LogError("[Report generating exceptions] Can't finish scenario - unexpected exception. Check next logs...: " + e);
                _blackout.Reset();
                loading.Hide();
                Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(432)));
                GoToScenarioSelectorOrComplexCourseSelector();
            }
            finally { IsLoading = false; }
        }

        /// <summary>
        /// Does nothing unless the session holds a (course index, minimal percentage) tuple. Course
        /// names are text entry 207 plus the course index, upper-cased: course 3 with 75.6 gives
        /// entry 210, and "75" for the percentage, which is truncated to an int.
        /// </summary>
        private void ShowMessageAboutCourse(double scenarioScore)
        {
            var courseAchieveDataOpt = SessionData.Get(SessionData.Key.LastUnlockedCourseAndPercentage, Opt<(int, double)>.None());
            if (!courseAchieveDataOpt.IsSome(out var courseAchieveData)) return;

            var (achievedCourse, minimalPercentageForAchieveCourse) = courseAchieveData;
            // In Algo mode a score of 1 or more shows text 588 with "@" replaced by the course
            // name and "#" by the percentage; a lower score shows text 591.
            if (_mode == CaseMode.Algo)
            {
                if (scenarioScore >= 1) // Если нет ошибок
                {
                    var achievedCourseName = TextData.Get(207 + achievedCourse).ToUpper();
                    var minimalPercentageForAchieveCourseText = ((int)minimalPercentageForAchieveCourse).ToString();
                    var unlockedCourseMessage = TextData.Get(588)
                        .Replace("@", achievedCourseName)
                        .Replace("#", minimalPercentageForAchieveCourseText);
                    Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(unlockedCourseMessage));
                }
                else
                {
                    Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(591)));
                }
            }
            else if (scenarioScore < minimalPercentageForAchieveCourse)
            {
                var achievedCourseName = TextData.Get(207 + achievedCourse).ToUpper();
                var dontUnlockedCourseMessage = TextData.Get(589).Replace("@", achievedCourseName);
                Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(dontUnlockedCourseMessage)); //подсказка, что не открыл другой курс
            }
        }

        /// <summary>
        /// With no unlocked-course tuple in the session the scenario selector opens; with one, the
        /// complex course selector opens.
        /// </summary>
        private static void GoToScenarioSelectorOrComplexCourseSelector()
        {
            var moduleId = SessionData.Get(SessionData.Key.LastUnlockedCourseAndPercentage, Opt<(int, double)>.None()).IsNone()
                ? MainMenuModuleId.ScenarioSelectModule
                : MainMenuModuleId.ComplexCourseSelectModule;

            Supyrb.Signals.Get<MainMenuShowModuleSignal>().Dispatch(moduleId);
        }

        /// <summary>
        /// Plays the timeline slice between the previous step's TimeEnd and the current step's
        /// TimeEnd; the first step starts from 0.
        /// </summary>
        private async UniTask StartProcess(CancellationToken token)
        {
            if (_contextData.currentActionIndex >= _contextData.maxSteps ||
                _contextData.currentActionIndex < 0) return;

            var currentAction = _complexActions[_contextData.currentActionIndex];

            var startTime = _contextData.currentActionIndex == 0 ? 0f : _complexActions[_contextData.currentActionIndex - 1].TimeEnd;
            var endTime = currentAction.TimeEnd;

            // A previous TimeEnd of 0 is taken as "no end set", so the search walks further back.
            // At index 4, with steps 3 and 2 at 0 and step 1 at 7.5, the start is 7.5. The loop
            // breaks once indexDiff exceeds the index, so if all earlier ends are 0 the start
            // stays 0.
            if (_contextData.currentActionIndex != 0 && startTime == 0)
            {
                var indexDiff = 2;
                while (startTime == 0)
                {
                    if (_contextData.currentActionIndex < indexDiff) break;
                    startTime = _complexActions[_contextData.currentActionIndex - indexDiff].TimeEnd;
                    indexDiff++;
                }
            }

            // Moves the start 1/30 s past the previous end, so 5.0 becomes about 5.033. Evaluate
            // then shows that pose before the subclass hook runs.
            const double EPS = 1.0 / 30.0;
            startTime += (float)EPS;

            _playable.time = startTime;
            _playable.Evaluate();

            await PostStartProcess(token);

            PlayAnimation(startTime, endTime);

            var message = currentAction.Description;
            if (!string.IsNullOrEmpty(message))
            {
                // The narration was preloaded in Launch. It is not awaited here; OnProcessFinished
                // waits for speaking to end before moving on.
                _speaker.SpeakPreloaded(message, characterType: CharacterType.Narrator, cancellationToken: token).Forget();
            }
        }

        protected virtual UniTask PostStartProcess(CancellationToken cancellationToken)
        {
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Hides the answer panel and removes every InteractableObject&lt;T&gt; in the scene
        /// through the overridable hook, walking the list from the end.
        /// </summary>
        private void RemoveInteractableObjects()
        {
            ClearMultipleAnswer();
            var interactableObjects = FindObjectsByType<InteractableObject<T>>(FindObjectsSortMode.None).ToList();
            for (int i = interactableObjects.Count - 1; i >= 0; i--)
            {
                var interactableObject = interactableObjects[i];
                RemoveInteractableObject(interactableObject);
            }
        }

        protected virtual void RemoveInteractableObject(InteractableObject<T> interactableObject)
        {
            // By default only the component is destroyed and its GameObject stays in the scene.
            Destroy(interactableObject);
        }

        public void ShowMultipleAnswer(List<OpenWorldScenarioButtonAction> actions, Vector3 snapPosition)
        {
            // Passes this controller to the view along with the options and their snap position.
            view.ShowMultipleAnswer(actions, snapPosition, this);
        }

        public void ClearMultipleAnswer()
        {
            view.HideMultipleAnswer();
        }

        /// <summary>
        /// A negative index throws. An index past the last step finishes the run with debriefing.
        /// SingleAnswer steps place buttons and wait for a choice, and Animation steps play their
        /// slice. Any other step type does nothing, so the run stays on it until ChangeAction or
        /// Finish moves it.
        /// </summary>
        private async UniTask InitAction(CancellationToken token = default)
        {
            if (_contextData.currentActionIndex < 0) throw new Exception("Current action index is less than 0, ignoring action initialization.");
            if (_contextData.currentActionIndex >= _contextData.maxSteps)
            {
                Finish(true).Forget();
                return;
            }

            var action = _complexActions[_contextData.currentActionIndex];

            view.SetActionName(action.Heading);

            switch (action.type)
            {
                case OpenWorldScenarioStep.Type.SingleAnswer:
                    SetupButtons(action);
                    break;
                case OpenWorldScenarioStep.Type.Animation:
                    await StartProcess(token);
                    break;
                default:
                    break;
            }
        }

        private async UniTask OnProcessFinished(CancellationToken token = default)
        {
            // Waiting for narration first keeps the next step from cutting off the current
            // description.
            await _speaker.WaitSpeaking(token);

            // A run that Finish has already stopped is left alone once the speech ends.
            if (!IsRunning())
            {
                return;
            }

            await PostProcessFinished(token);

            _contextData.isFinished = true;
            // With maxSteps 5, index 3 moves to 4 and starts that step, while index 4 finishes the
            // run.
            if (_contextData.currentActionIndex + 1 < _contextData.maxSteps)
            {
                _contextData.currentActionIndex++;
                InitAction().Forget();
            }
            else
            {
                Finish(true).Forget();
            }
        }

        protected virtual UniTask PostProcessFinished(CancellationToken cancellationToken)
        {
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Manual update mode means the director advances only through Evaluate calls from
        /// AnimationPlayer. Cancelling the previous token stops any older loop at its next Yield,
        /// so a single loop drives the timeline.
        /// </summary>
        private void PlayAnimation(double startTime, double endTime)
        {
            if (_playable != null)
            {
                _playable.timeUpdateMode = DirectorUpdateMode.Manual;
                _playable.time = startTime;
            }

            if (_contextData != null)
            {
                _contextData.animEndTime = endTime;
                _contextData.isPaused = false;
            }

            _animationCts?.Cancel();
            _animationCts = new CancellationTokenSource();
            AnimationPlayer(_animationCts.Token).Forget();
        }

        /// <summary>
        /// Each frame adds the scaled Time.deltaTime and evaluates. When the next step would pass
        /// animEndTime, the director is clamped to the end, shown, reset to 0 and the step is
        /// marked done. With time 9.98, a delta of 0.033 and an end of 10, the check sees 10.013
        /// and clamps. Pause ends the loop through isPaused.
        /// </summary>
        private async UniTask AnimationPlayer(CancellationToken token)
        {
            while (!_contextData.isPaused)
            {
                if (_playable == null) return;
                if (_playable.time + Time.deltaTime > _contextData.animEndTime)
                {
                    _playable.time = _contextData.animEndTime;
                    _playable.Evaluate();
                    _playable.time = 0;

                    OnProcessFinished().Forget();
                    return;
                }

                _playable.time += Time.deltaTime;
                _playable.Evaluate();

                await UniTask.Yield(token);
            }
        }

        /// <summary>
        /// Calling it again does nothing. Setting isPaused also makes a running AnimationPlayer
        /// loop exit at its next check.
        /// </summary>
        private void Pause()
        {
            if (_contextData.isPaused) return;

            _contextData.pauseTime = _playable.time;
            _playable.Pause();
            _speaker.PauseSpeaking();
            _contextData.isPaused = true;
        }

        /// <summary>
        /// Buttons that RecordMistake marked as wrong, with their original image colours;
        /// RecordCorrect restores them in Algo and Study modes.
        /// </summary>
        private readonly List<(Button, Color)> _buttonDefaultColors = new();

        /// <summary>
        /// The _changingAction flag drops navigation calls while one is in progress. Pausing and
        /// jumping to animEndTime shows the final pose of the step being left. Going back from step
        /// 0 re-initialises step 0 instead of moving to index -1.
        /// </summary>
        protected async UniTask ChangeAction(bool isForward, CancellationToken token = default)
        {
            if (_changingAction) return;

            _changingAction = true;

            RemoveInteractableObjects();
            Pause();

            if (_playable != null)
            {
                _playable.time = _contextData.animEndTime;
                _playable.Evaluate();
            }

            PostChangeAction();

            _contextData.isFinished = true;

            if (_contextData.currentActionIndex == 0 && !isForward)
            {
                await InitAction(token);
                _changingAction = false;
                return;
            }

            _contextData.currentActionIndex += isForward ? 1 : -1;
            await InitAction(token);

            // Waiting a frame before clearing the flag makes a second input in the same frame get
            // ignored.
            await UniTask.NextFrame(token);
            _changingAction = false;
        }

        protected virtual void PostChangeAction()
        {

        }

        private async UniTask RecordCorrect(Button btn, int buttonsActionIndex, CancellationToken token)
        {
            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(false);
            // A step that already has a mistake keeps its -1, so a correct answer after an error
            // still counts as failed.
            if (_contextData.reportInfo.answers[_contextData.currentActionIndex] != -1)
            {
                _contextData.reportInfo.answers[_contextData.currentActionIndex] = 1;
            }

            switch (_mode)
            {
                case CaseMode.Algo:
                // In Algo and Study modes the chosen button shows view.colors[1] for one scaled
                // second, then it and every button marked wrong get their colours and
                // interactability back.
                case CaseMode.Study:
                    {
                        if (btn != null)
                        {
                            ColorBlock colorBlock = ColorBlock.defaultColorBlock;
                            colorBlock.disabledColor = Color.white;

                            btn.colors = colorBlock;
                            btn.interactable = false;

                            var prevColor = btn.image.color;
                            btn.image.color =  view.colors[1];

                            await UniTask.Delay(TimeSpan.FromSeconds(1), ignoreTimeScale: false, cancellationToken: token);

                            btn.image.color = prevColor;

                            foreach (var (buttonDefaultColor, color) in _buttonDefaultColors.Where(buttonDefaultColor => buttonDefaultColor.Item1 != null))
                            {
                                buttonDefaultColor.image.color = color;
                                buttonDefaultColor.interactable = true;
                            }

                            _buttonDefaultColors.Clear();
                            btn.interactable = true;
                        }

                        break;
                    }
            }


            RemoveInteractableObjects();

            // The next index comes from the chosen option, not from the current step. In Exam
            // mode, options pooled from all steps can move the run, for example, from step 2 to
            // step 7 when the option's ActionIndex is 6.
            _contextData.currentActionIndex = buttonsActionIndex + 1;
            await InitAction(token);
        }

        /// <summary>
        /// Marks the current step as failed. In exam mode it moves straight to the next step.
        /// Otherwise it shows the mistake heading for two seconds, speaks text 343 and disables the
        /// button in view.colors[2], storing its old colour for RecordCorrect.
        /// </summary>
        private void RecordMistake(Button btn)
        {
            _contextData.reportInfo.answers[_contextData.currentActionIndex] = -1;
            if (IsExamMode)
            {

                RemoveInteractableObjects();
                _contextData.currentActionIndex++;

                InitAction().Forget();
                return;
            }

            // Cancelling the earlier display keeps an older timer from restoring the heading over
            // the new mistake message.
            _showMistakeCts?.Cancel();
            _showMistakeCts = new CancellationTokenSource();
            ShowMistakeReason(_showMistakeCts.Token).Forget();

            var textShow = TextData.Get(343);
            if (!string.IsNullOrEmpty(textShow))
            {
                _speaker.SpeakPreloaded(textShow, characterType: CharacterType.Narrator).Forget();
            }

            ColorBlock colorBlock = ColorBlock.defaultColorBlock;
            colorBlock.disabledColor = Color.white;
            
            if (!btn)
                return;
            btn.colors = colorBlock;
            btn.interactable = false;
            _buttonDefaultColors.Add((btn, btn.image.color));
            btn.image.color = view.colors[2];
        }

        /// <summary>
        /// _showMistakeCts restarts the heading display, _animationCts owns the running
        /// AnimationPlayer loop, and the two flags guard ChangeAction and Finish against
        /// overlapping calls.
        /// </summary>
        private CancellationTokenSource _showMistakeCts = null;
        private CancellationTokenSource _animationCts;
        private bool _changingAction;
        private bool _isFinishing;


        /// <summary>
        /// DoButtonAction calls this only in Exam mode with wrongTool false, so through that path
        /// IsExamMode holds and the run moves on to the next step at once. The non-exam branch
        /// picks text 344 for a wrong tool and leaves the button untouched in that case.
        /// </summary>
        private void RecordMistakeExam(Button btn, int buttonsActionIndex, bool wrongTool = false)
        {
            Debug.Log($"Button's Action Index = {buttonsActionIndex}");
            _contextData.reportInfo.answers[_contextData.currentActionIndex] = -1;
            if (IsExamMode)
            {

                RemoveInteractableObjects();
                _contextData.currentActionIndex++;
                InitAction().Forget();
                return;
            }

            _showMistakeCts?.Cancel();
            _showMistakeCts = new CancellationTokenSource();

            ShowMistakeReason(_showMistakeCts.Token).Forget();

            var textShow = wrongTool ? TextData.Get(344) : TextData.Get(343);
            if (!string.IsNullOrEmpty(textShow))
            {
                _speaker.SpeakPreloaded(textShow, characterType: CharacterType.Narrator).Forget();
            }

            ColorBlock colorBlock = ColorBlock.defaultColorBlock;
            colorBlock.disabledColor = Color.white;
            if (btn && !wrongTool)
            {
                btn.colors = colorBlock;
                btn.interactable = false;
            }

            if (btn && !wrongTool)
            {
                _buttonDefaultColors.Add((btn, btn.image.color));
                btn.image.color = view.colors[2];
            }
        }


        /// <summary>
        /// The heading goes back to the current step's heading after two scaled seconds unless a
        /// newer mistake cancels the timer first.
        /// </summary>
        private async UniTask ShowMistakeReason(CancellationToken token = default)
        {
            view.SetActionName(TextData.Get(343));

            await UniTask.Delay(TimeSpan.FromSeconds(2), ignoreTimeScale: false, cancellationToken: token);

            view.SetActionName(_complexActions[_contextData.currentActionIndex].Heading);
        }

        /// <summary>
        /// Exam mode pools the snap points of every step that has them, keeps those whose first
        /// tuple item is true and removes duplicates, so the learner can pick from any step. Other
        /// modes use only the current step's snap points and drop the incorrect ones in Algo mode.
        /// Options are grouped by snap path, and each group gets one interactable object; a path
        /// that cannot be found is logged and skipped.
        /// </summary>
        private void SetupButtons(OpenWorldScenarioStep action)
        {
            List<OpenWorldScenarioButtonAction> buttonSceneActions = new List<OpenWorldScenarioButtonAction>();

            switch (_mode)
            {
                case CaseMode.Exam:
                    buttonSceneActions = _complexActions.Where(x => x.SnapPoints != null)
                                                        .SelectMany(x => x.SnapPoints)
                                                        .Where(x => x.Item1)
                                                        .Distinct()
                                                        .Select(x => new OpenWorldScenarioButtonAction
                                                        {
                                                            description = x.Description,
                                                            isCorrect = x.Correct,
                                                            snapPointName = x.Path,
                                                            buttonsActionIndex = x.ActionIndex
                                                        })
                                                        .ToList();
                    break;
                default:
                    foreach (var button in action.SnapPoints)
                    {
                        if (!button.Correct && (_mode == CaseMode.Exam || _mode == CaseMode.Algo)) continue;

                        buttonSceneActions.Add(new OpenWorldScenarioButtonAction
                        {
                            description = button.Description,
                            isCorrect = button.Correct,
                            snapPointName = button.Path,
                            buttonsActionIndex = button.ActionIndex
                        });
                    }
                    break;
            }

            var groups = buttonSceneActions.GroupBy((x) => x.snapPointName);
            foreach (var group in groups)
            {
                var snapPoint = GameObject.Find(group.Key);
                if (snapPoint == null)
                {
                    Debug.LogError($"Объект привязки ({group.Key}) не найден на сцене!");
                    continue;
                }
                AddInteractableObjectTo(snapPoint).Init(group.ToList(), this);
            }
        }
        /// <summary>
        /// A correct choice starts RecordCorrect without awaiting it or passing a token. A wrong
        /// one goes to RecordMistakeExam in Exam mode and to RecordMistake otherwise.
        /// </summary>
        public void DoButtonAction(OpenWorldScenarioButtonAction action, Button button = null)
        {
            if (action.isCorrect)
            {
                RecordCorrect(button, action.buttonsActionIndex, CancellationToken.None).Forget();
            }
            else
            {
                if (_mode == CaseMode.Exam)
                {
                    RecordMistakeExam(button, action.buttonsActionIndex);
                }
                else
                {
                    RecordMistake(button);
                }
            }
        }

        /// <summary>
        /// Subclasses attach the InteractableObject&lt;T&gt; to the snap point and return it;
        /// SetupButtons then initialises it with the group's options and this controller.
        /// </summary>
        protected abstract InteractableObject<T> AddInteractableObjectTo(GameObject @object);

        public bool IsExamMode => _mode == CaseMode.Exam;

        public CaseMode Mode => _mode;
    }
}
