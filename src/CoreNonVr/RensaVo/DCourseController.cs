/*
 * Runs a lesson as an ordered list of actions played over a loaded 3D model and its timeline.
 * Launch downloads the lesson's action list as JSON, preloads narration audio, loads the scene and
 * model, fills the view and plays action 0. Each action either plays a timeline segment with
 * narration or asks a question (a four-answer classic question or a multiselect panel) and waits
 * for the answer. When a segment or question ends, OnAnimationFinishedSync moves to the next
 * action, waits on a continue button, or finishes the course. Playback state (index, pause flag
 * and time, segment end time, the isFinished flag, and answers) lives in _dCourseModel and is
 * shared by most methods. FetchAsync runs the same downloads ahead of time so a later launch can
 * use cached data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Blackout;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.ControlInstructions;
using Core.Prefetch;
using Core.ReportViewer;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Core.SpeechKit;
using Core.Selector;
using Core.Api.Files.Download;
using Core.Api.Tts;
using Supyrb;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Zenject;
using Newtonsoft.Json;
using Object = UnityEngine.Object;

namespace CoreNonVr.RensaVo
{
    using Core.PF;
    using Core.PF.TitleData;
    using Core.Api.Files;
    using Core.Api.Files.Download;
    using ModestTree;

    /// <summary>
    /// Registers itself with the case prefetcher in Awake. It is then driven by its view's
    /// callbacks and by the control instruction generated for each action.
    /// </summary>
    public class DCourseController : SceneAndModelLoader, IControllableByInstruction, IPrefetchableCaseController
    {
        /// <summary>
        /// Assigned in the inspector. Finish awaits its CreateReport to get the lesson score, which
        /// is then compared with the session's target score.
        /// </summary>
        [SerializeField] private CourseReportGenerator reportGenerator;
        [Inject] private IBlackout _blackout;
        [Inject] private Speaker _speaker;
        [Inject] private PlayfabTitleData _titleData;
        [Inject] private PlayfabService _playfab;
        [Inject] private ReportController _reportController;
        [Inject] private Language _language;
        [Inject] private CasePrefetcher _casePrefetcher;
        [Inject] private ISingleTextFileLoader _singleTextFileLoader;

        /// <summary>
        /// Raised with the new index whenever the current action changes. Awake subscribes the
        /// view's SetSegment to it, so the view's segment display follows navigation.
        /// </summary>
        public Action<int> OnActionChanged;

        /// <summary>
        /// Ordered actions loaded in LaunchInternal and indexed by
        /// _dCourseModel.currentActionIndex. An action with a positive AnimationEndTime owns a
        /// timeline segment ending there. The code treats zero or less as an action without its own
        /// segment.
        /// </summary>
        private List<LessonRuntimeData> _complexActions;
        private LessonSelectorData _currentCourse;
        /// <summary>
        /// The instruction generated for the action now playing. Play cleans it up before anything
        /// else starts.
        /// </summary>
        private ControlInstruction _currentInstruction;
        /// <summary>
        /// Playback state read and written by nearly every method. Awake creates one so early
        /// callbacks have state, and each launch replaces it.
        /// </summary>
        private DCourseModel _dCourseModel;
        private DCourseView _dCourseView;
        /// <summary>
        /// True from the end of a successful launch until either finish path runs. IsRunning and
        /// FinishCourseIfActive read it.
        /// </summary>
        private bool _isInit;
        private GameObject _model;
        private PlayableDirector _playableDirector;
        /// <summary>
        /// Each question method cancels its previous token before waiting again, and both finish
        /// paths cancel them too. A cancelled wait makes the question method skip advancing.
        /// </summary>
        private CancellationTokenSource _classicQuestionCheckCts;
        private CancellationTokenSource _questionCheckCts;
        /// <summary>
        /// Model buttons and toggles keyed by object name, built in SetupModel. ToDictionary throws
        /// if two of them share a name. Both finish paths clear these lookups so the reset methods
        /// do nothing.
        /// </summary>
        private Dictionary<string, Button> _existingButtonByName;
        private Dictionary<string, Toggle> _existingToggleByName;
        /// <summary>
        /// Every transform in the model, inactive ones included. Multiselect answers search it by
        /// name to place their checkboxes.
        /// </summary>
        private Transform[] _assetChildren;
        private Camera _camera;

        /// <summary>
        /// True while LaunchInternal runs and while Finish runs. Finish clears it in its finally
        /// block.
        /// </summary>
        public bool IsLoading { get; private set; }

        public PlayableDirector GetPlayable()
        {
            return _playableDirector;
        }

        /// <summary>
        /// Does all its work synchronously and hands back an already completed task.
        /// </summary>
        public UniTask OnAnimationFinished()
        {
            OnAnimationFinishedSync();
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Setting isFinished makes the next Play restart an action instead of resuming. Example:
        /// with maxActions 5 at index 3, the index becomes 4 and plays. At index 4, 4+1 is not
        /// below 5, so playback pauses and the course finishes.
        /// </summary>
        private void OnAnimationFinishedSync()
        {
            _dCourseModel.isFinished = true;
            if (ProcessContinueButton())
                return;

            if (_dCourseModel.currentActionIndex + 1 < _dCourseModel.maxActions)
            {
                _dCourseModel.currentActionIndex++;
                OnActionChanged?.Invoke(_dCourseModel.currentActionIndex);
                Play();
            }
            else
            {
                Pause();
                Finish().Forget();
            }
        }

        /// <summary>
        /// Returns true when the current action asks for a continue button. The timeline then
        /// pauses while narration keeps going, and the caller stops without advancing. Null state
        /// or an index out of range returns false, so the caller advances as usual.
        /// </summary>
        private bool ProcessContinueButton()
        {
            if (_dCourseModel == null || _complexActions == null)
                return false;

            var index = _dCourseModel.currentActionIndex;
            if (index < 0 || index >= _complexActions.Count)
                return false;

            var showInfo = _complexActions[index].IsContinueButtonShown;
            if (!showInfo)
                return false;

            Pause(false);
            _dCourseView.ToggleContinueButton(true);
            return true;
        }

        public double GetAnimationEndTime()
        {
            return _dCourseModel.animEndTime;
        }

        public bool CanPlayAnimation()
        {
            return _playableDirector != null && !_dCourseModel.isPaused;
        }

        /// <summary>
        /// Calls the stop callback at once and logs an error. No button is created.
        /// </summary>
        public void CreateCycleButton(string actionButtonName, string stopButtonName, Action onActionPressed, Action onStopPressed)
        {
            onStopPressed?.Invoke();
            Debug.LogError("DCourseController doesn't have CreateCycleButton method!");
        }

        /// <summary>
        /// SetValueWithoutNotify moves the slider to the timeline time without calling the slider's
        /// change listeners.
        /// </summary>
        public void OnAnimationTick(float time)
        {
            _dCourseView.timelineSlider.SetValueWithoutNotify(time);
        }

        private void Awake()
        {
            // Registers for prefetching before any launch, so FetchAsync can be called for lessons
            // later.
            _casePrefetcher.AddController(this);

            _dCourseView = GetComponent<DCourseView>();
            // The callbacks passed in, in order: finish, step backward, step forward, play/pause,
            // scroll timeline, set timeline, toggle volume.
            _dCourseView.Init(this,
                () => { Finish().Forget(); },
                () => { ChangeAction(false); },
                () => { ChangeAction(true); },
                PlayOrPauseAnim,
                ScrollTimeline,
                SetTimeline,
                ControlVolume
            );
            OnActionChanged += _dCourseView.SetSegment;
            // Gives Pause and the view callbacks a model before the first launch. LaunchInternal
            // replaces it.
            _dCourseModel = new DCourseModel();
        }

        /// <summary>
        /// Reopens the question panel only for an unanswered classic question with exactly four
        /// answers, the same test ClassicQuestionCheck uses before it shows one.
        /// </summary>
        public void SetCanvasStatus(bool status)
        {
            _dCourseView.SetActivePanel(status);
            
            if (!status)
                return;

            // Needs a launched course: _complexActions is null until LaunchInternal loads it.
            var action = _complexActions[_dCourseModel.currentActionIndex];
            var question = action.Heading;
            var clickAnswers = action.Answers;
            
            if (!question.IsCorrect() || clickAnswers.Count != 4 || _dCourseModel.reportInfo.answeredQs.ContainsKey(question))
                return;

            _dCourseView.ShowQuestionPanel(true);
        }

        /// <summary>
        /// Wraps LaunchInternal so IsLoading stays true for the whole load, including failed
        /// returns.
        /// </summary>
        public async UniTask<ICaseLoadStatus> Launch(LessonSelectorData lesson)
        {
            IsLoading = true;
            var status = await LaunchInternal(lesson);
            IsLoading = false;
            return status;
        }

        private async UniTask<ICaseLoadStatus> LaunchInternal(LessonSelectorData lesson)
        {
            UnityEngine.Debug.Log($"[Launcher] Started Course -> ID: {lesson.id} Name: {lesson.name}.");
            SessionData.Set(SessionData.Key.ReportInfo, $"LESSON - ID: {lesson.id} | Name: {lesson.name}");
            ShowLoadingLogSignal.Send("Launching");

            // A fresh model per launch drops the index, pause state and answers of any earlier
            // course.
            _dCourseModel = new DCourseModel();
            _dCourseView.closeButton.interactable = true;
            _currentCourse = lesson;
            var sceneKey = _currentCourse.GetLocationKey();

            // Fails before any download when the lesson has no usable location key.
            if (!sceneKey.IsCorrect())
                return new FailedLoadStatus($"Course addressable location key {sceneKey} is null or empty",
                    FailedLoadStatus.ErrorType.AssetNotFound);

            // The action list must load first: the audio requests and the view data below are
            // built from it. A failure returns MissingAttributes before audio or scene loading.
            var remoteCourseData = await GetLessonRuntimeData(
                _titleData.S3Config.BooksConfig.GetBooksCurrentPath(),
                lesson.id,
                CancellationToken.None
            );

            if (remoteCourseData.IsErr(out var resourceException, out var actions))
            {
                return new FailedLoadStatus(
                    $"Failed to load lesson runtime data: {resourceException}",
                    FailedLoadStatus.ErrorType.MissingAttributes
                );
            }
            
            _complexActions = actions;

            var actionsCount = _complexActions.Count;
            // Passes the lesson id and action count, which the navigation code checks the index
            // against as maxActions.
            _dCourseModel.Init(lesson.id, actionsCount);
            _dCourseModel.reportInfo.complexActions = _complexActions;
            _dCourseModel.reportInfo.specializationIds = lesson.specializationIds;
            // The narrator voice is the default here; ActionSpeak switches the voice for each
            // action.
            _speaker.SetCharacterTypeGender(CharacterType.Narrator, CharacterGender.Male);

            // The hash set keeps a description used by several actions to a single request.
            // Descriptions failing IsCorrect are skipped.
            var preLoadBodySpeechRequests = _complexActions.Where(action => action.Description.IsCorrect())
                .Select(action => action.Description).ToHashSet()
                .Select((description) => Speaker.SpeechLoadRequestFromCharacter(description, _language.CurrentLanguage))
                .ToList();

            var audioPreloadCts = new CancellationTokenSource();
            var modelLoaded = new Box<bool>(false);

            // Progress callbacks feed the loading screen. Errors in the result are only looked at
            // after the model has loaded.
            var audioDownloadResult = await _speaker.PreloadSpeech(
                preLoadBodySpeechRequests,
                audioHash => { ShowLoadingLogSignal.Send($"Media loaded: {audioHash}"); },
                progressPercentage => { loading.SetProgress("", progressPercentage); },
                audioPreloadCts.Token
            );

            // The model key is "DC" plus the lesson id, so id 17 gives DC17. FetchAsync builds the
            // same key, so prefetched assets match.
            var partToAddressableHash = $"DC{_currentCourse.id}";
            ShowLoadingLogSignal.Send("Preparing graphics");

            var modelLoadedResult = await LoadSceneAndModel(sceneKey, partToAddressableHash);

            // A failed model load cancels the audio token and returns the failure status
            // unchanged.
            if (modelLoadedResult is FailedLoadStatus failedLoad)
            {
                audioPreloadCts.Cancel();
                return failedLoad;
            }

            var successfullyLoadedModel = (modelLoadedResult as SuccessModelLoadStatus)!.Model;
            // Must run before the lighting signal below, because that signal reads _camera, which
            // SetupModel sets.
            SetupModel(successfullyLoadedModel);

            loading.SetTitle(TextData.Get(420));
            loading.SetProgressCount(0, preLoadBodySpeechRequests.Count);

            modelLoaded.value = true;
            ShowLoadingLogSignal.Send("Awaiting media files");

            await UniTask.WaitUntil(() => audioDownloadResult != null, cancellationToken: audioPreloadCts.Token);

            // A speech preload error is logged, and the launch goes on.
            audioDownloadResult.MatchErr(err => { Debug.Log($"Pre-download error: {err}"); });

            ((LightSetupSignal)Signals.Get<LightSetupSignal>()).Dispatch(sceneKey, _camera.transform);

            // Receives the last action with a positive end time, or null when no action has a
            // segment.
            _dCourseView.ResetView(_complexActions.LastOrDefault(x => x.AnimationEndTime > 0f));
            _dCourseView.SetActivePanel(true);

            // Pairs each action that has a segment with its index in the full list, so the view
            // can map back to action indices. Example: end times 0, 4, 0, 9 give (1, heading 1)
            // and (3, heading 3).
            var complexActionInfoValues = _complexActions
                .Select((action, index) => (action, index))
                .Where(pair => pair.action.AnimationEndTime > 0f)
                .Select(pair => (pair.index, pair.action.Heading))
                .ToList();

            ShowLoadingLogSignal.Send("Preparing data");
            await _dCourseView.SetValue(complexActionInfoValues);

            // Listeners hear about action 0 before the first Play; _isInit turns true only after
            // loading has succeeded.
            OnActionChanged?.Invoke(0);
            _isInit = true;
            Play();

            await UniTask.Yield();
            (await _blackout.ShowAndGetHideTask()).FireOperation();
            // The report start time is taken after loading and the blackout, so loading time is
            // not counted.
            _dCourseModel.reportInfo.sTime = DateTime.Now;

            // A launch marks the course cached with isForced true; FetchAsync passes false.
            CaseCache.AddCachedCourse(_currentCourse.id, _language.CurrentLanguage, isForced: true);
            return new SuccessCaseLoadStatus();
        }

        public bool IsRunning()
        {
            return _isInit;
        }

        private void PlayOrPauseAnim()
        {
            if (_dCourseModel.isPaused)
                Play();
            else
                Pause();
        }

        /// <summary>
        /// Puts the model at the origin with zero rotation, and puts the director at time 0,
        /// paused, so nothing plays before the first action starts. Throws if no child is named
        /// Camera with a Camera component; LaunchInternal does not catch this.
        /// </summary>
        private void SetupModel(GameObject model)
        {
            _model = model;
            _model.transform.position = Vector3.zero;
            _model.transform.eulerAngles = Vector3.zero;
            _playableDirector = _model.GetComponentInChildren<PlayableDirector>();
            _playableDirector.playOnAwake = false;
            _playableDirector.time = 0;
            _playableDirector.Pause();
            _camera = _model.GetComponentsInChildren<Transform>()
                .FirstOrDefault(x => x.name == "Camera")?.GetComponent<Camera>();

            if (_camera == null)
                throw new Exception("Camera not found");

            // Adds an AudioListener to the lesson camera only when it lacks one.
            if (_camera.GetComponent<AudioListener>() == null)
                _camera.gameObject.AddComponent<AudioListener>();

            _camera.farClipPlane = 10;

            ((ToggleFpcSignal)Signals.Get<ToggleFpcSignal>()).Dispatch(false);
            // Inactive objects are included, so a button that starts hidden can still be found by
            // name.
            _existingButtonByName = _model.GetComponentsInChildren<Button>(true).ToDictionary(x => x.name);
            _existingToggleByName = _model.GetComponentsInChildren<Toggle>(true).ToDictionary(x => x.name);
            
            var modelCanvas = _model.GetComponentInParent<Canvas>();
            // Sets sortingOrder 1 only when the model sits under a Canvas.
            if (modelCanvas != null)
                modelCanvas.sortingOrder = 1;
            
            _assetChildren = _model.GetComponentsInChildren<Transform>(true);
        }
        
        /// <summary>
        /// Returns errors as Res values: a missing LessonRuntime key, a loader error, or an
        /// exception caught inside the try.
        /// </summary>
        private async UniTask<Res<List<LessonRuntimeData>>> GetLessonRuntimeData(
            Dictionary<string, string> bookPaths, 
            string courseId,
            CancellationToken cancellationToken
        )
        {
            if (!bookPaths.TryGetValue("LessonRuntime", out var lessonRuntimeRemotePath))
            {
                return new Exception("'LessonRuntime' key not found on remote path config.");
            }
            
            try
            {
                // Pads ids shorter than 12 characters with leading zeros, so "42" becomes
                // "000000000042". Longer ids stay as they are.
                var paddedCourseId = courseId.PadLeft(12, '0');
                // The remote file is <LessonRuntime path>/<padded id>/<language code>.json.
                var preLoadLessonDataConfig = JsonFileUpdateConfig.ForDb(
                    remoteFilePath:
                    $"{lessonRuntimeRemotePath}/{paddedCourseId}/{_language.CurrentLanguage.LanguageCode}.json"
                );

                var runtimeResult =
                    await _singleTextFileLoader.LoadObject<ListOf<LessonRuntimeData>>(preLoadLessonDataConfig, cancellationToken);
                if (runtimeResult.IsErr(out var err, out var val))
                {
                    return err;
                }

                return Res<List<LessonRuntimeData>>.Ok(val);
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Cleanup runs in this order: build the report from reportInfo, cancel the question waits,
        /// release the model, load the start scene, switch to a selector, then hide loading. Any
        /// exception skips the rest, logs, shows a warning and still switches to a selector.
        /// </summary>
        private async UniTaskVoid Finish()
        {
            IsLoading = true;
            ((CaseControllerFinishedSignal)Signals.Get<CaseControllerFinishedSignal>()).Dispatch();

            Debug.Log($"[DCourseController] Started finish course -> ID: {_currentCourse.id} | Name: {_currentCourse.name}");

            try
            {
                _dCourseView.ToggleContinueButton(false);
                // These lookups point into the model that is about to be released. Setting them to
                // null makes the reset methods return early.
                _existingButtonByName = null;
                _existingToggleByName = null;
                _assetChildren = null;
                loading.Show(TextData.Get(210));

                Pause();

                Debug.Log("[DCourseController] Deactivate close button");
                // Disabled during teardown; LaunchInternal turns it back on for the next launch.
                _dCourseView.closeButton.interactable = false;

                var score = await reportGenerator.CreateReport(
                    _dCourseModel.reportInfo,
                    _currentCourse,
                    _playfab.AuthData?.UserName
                );

                Debug.Log("[DCourseController] Await statistics controller init...");
                ((UpdateStatisticsSignal)Signals.Get<UpdateStatisticsSignal>()).Dispatch();

                // Restores full volume in case the mute toggle left it at 0.
                AudioListener.volume = 1f;

                _isInit = false;
                // Cancelling the pending question waits makes those methods skip
                // OnAnimationFinishedSync, so no action advances after the finish.
                _classicQuestionCheckCts?.Cancel();
                _questionCheckCts?.Cancel();

                ((ToggleCursorSignal)Signals.Get<ToggleCursorSignal>()).Dispatch(true);

                Debug.Log("[DCourseController] Release addressable instance");

                // Released only when a model was set up, since a launch can fail before SetupModel
                // runs.
                if (_model != null)
                    Addressables.ReleaseInstance(_model);

                ((ToggleFpcSignal)Signals.Get<ToggleFpcSignal>()).Dispatch(true);
                _dCourseView.SetActivePanel(false);

                await _sceneLoader.InitStartScene();
                
                GoToLibrarySelectorOrComplexCourseSelector();

                Debug.Log("[DCourseController] Activate blackout");
                var blackoutSignal = await _blackout.ShowAndGetHideTask();

                Debug.Log("[DCourseController] Hide loading and blackout");
                loading.Hide();
                blackoutSignal.FireOperation();

                _reportController.Launch();
                Debug.Log($"[DCourseController] Successfully finished for ID: {_currentCourse.id}");
                // Shows a warning only when a score target exists for the session and this
                // lesson's score is below it.
                ShowMessageAboutCourse(score);
            }
            catch (Exception e)
            {
                Debug.LogError("[Report generating exceptions] Can't finish DCourse - unexpected exception. " +
                               "Check next logs...: " + e);
                // Resets the blackout and hides loading so the user is not left on a blank screen.
                _blackout.Reset();
                loading.Hide();
                ((ShowWarningSignal)Signals.Get<ShowWarningSignal>()).Dispatch(new Warning1Config(TextData.Get(432)));
                
                GoToLibrarySelectorOrComplexCourseSelector();
            }
            finally
            {
                // Cleared whether the finish succeeded or failed.
                IsLoading = false;
            }
        }

        /// <summary>
        /// The session Score entry is a pair whose second item is the target. With no entry nothing
        /// happens. Example: target 0.8 with score 0.75 shows the warning; a score of 0.8 shows
        /// nothing.
        /// </summary>
        private void ShowMessageAboutCourse(double lessonScore)
        {
            if (!SessionData.Get(SessionData.Key.Score, Opt<(int, double)>.None()).IsSome(out var config))
                return;
            
            var (unused, targetScore) = config;

            if (lessonScore >= targetScore)
                return;

            var failedExercisesWarningConfig = new Warning1Config(TextData.Get(590));
            ((ShowWarningSignal)Signals.Get<ShowWarningSignal>()).Dispatch(failedExercisesWarningConfig);
        }
        
        private static void GoToLibrarySelectorOrComplexCourseSelector()
        {
            // The session Score entry decides where to go: no entry opens the library selector,
            // and an entry opens the complex course selector.
            var isSelectorByLibrary = SessionData.Get(SessionData.Key.Score, Opt<(int, double)>.None()).IsNone(); 
            var moduleId = isSelectorByLibrary
                ? MainMenuModuleId.LibrarySelector
                : MainMenuModuleId.ComplexCourseSelector;
            
            ((MainMenuShowModuleSignal)Signals.Get<MainMenuShowModuleSignal>()).Dispatch(moduleId);
        }

        /// <summary>
        /// The same cleanup as Finish, without the report, the scene reload or the navigation.
        /// FinishCourseIfActive calls it only when _isInit is true.
        /// </summary>
        private void FinishWithoutSwitchingLevel()
        {
            ((CaseControllerFinishedSignal)Signals.Get<CaseControllerFinishedSignal>()).Dispatch();

            Pause();

            AudioListener.volume = 1f;

            _isInit = false;
            _classicQuestionCheckCts?.Cancel();
            _questionCheckCts?.Cancel();

            if (_model != null)
                Addressables.ReleaseInstance(_model);

            ((ToggleFpcSignal)Signals.Get<ToggleFpcSignal>()).Dispatch(true);
            _dCourseView.SetActivePanel(false);

            ((ToggleCursorSignal)Signals.Get<ToggleCursorSignal>()).Dispatch(true);
        }

        /// <summary>
        /// isFinished decides what happens: true restarts the current action through StartProcess,
        /// and false resumes the segment from pauseTime to animEndTime and resumes speech. It is
        /// then cleared, so a later Play resumes rather than restarts.
        /// </summary>
        private void Play()
        {
            _currentInstruction?.Clean();
            _dCourseView.ToggleContinueButton(false);
            _dCourseModel.isPaused = false;
            _dCourseView.SetPlaySprite(false);

            if (_dCourseModel.isFinished)
            {
                StartProcess();
            }
            else
            {
                PlayAnimation(_dCourseModel.pauseTime, _dCourseModel.animEndTime);
                _speaker.ResumeSpeaking();
            }

            _dCourseModel.isFinished = false;
        }

        private void StartProcess()
        {
            // An index outside 0 to maxActions-1 leaves Play without starting anything.
            if (_dCourseModel.currentActionIndex >= _dCourseModel.maxActions || _dCourseModel.currentActionIndex < 0)
                return;

            // Clears highlight colours and hides the model buttons and toggles left over from the
            // previous action.
            ResetTogglePortsColor();
            ResetCheckBoxesColor();
            ResetExistingToggles();
            ResetExistingButtons();

            var currentActionInfo = _complexActions[_dCourseModel.currentActionIndex];

            // Narrative actions play from the end of the previous segment to their own end time,
            // with narration and a hint.
            if (currentActionInfo.IsNarrative)
            {
                var startTime = GetStartTime();
                PlayAnimation(startTime, currentActionInfo.AnimationEndTime);
                ActionSpeak(currentActionInfo);
                _dCourseView.SetScrollHintText(currentActionInfo.Heading);

                return;
            }
            
            // Question actions play nothing. The director jumps to the nearest earlier positive
            // end time and Evaluate shows that frame while paused. Example: end times 2, 0, 5
            // before index 3 give 5. With none, the time does not change.
            for (var prevIndex = _dCourseModel.currentActionIndex - 1; prevIndex != -1; prevIndex--)
            {
                var endTime = _complexActions[prevIndex].AnimationEndTime;
                if (endTime <= 0)
                    continue;

                _playableDirector.time = endTime;
                _playableDirector.Evaluate();
                break;
            }

            if (currentActionInfo.IsMultiselect)
            {
                StartMultiselectProcess(currentActionInfo).Forget();
            }
            else
            {
                ClassicQuestionCheck(currentActionInfo).Forget();
            }
        }

        /// <summary>
        /// Returns the end time of the nearest earlier action with a segment, or 0. Example: end
        /// times 4, 0, 0 at index 3 give 4; index 0 gives 0.
        /// </summary>
        private float GetStartTime()
        {
            for (var prevIndex = _dCourseModel.currentActionIndex - 1; prevIndex >= 0; prevIndex--)
            {
                float startTime = _complexActions[prevIndex].AnimationEndTime;
            
                if (startTime > 0)
                    return startTime;
            }
            
            return 0;
        }

        private void ActionSpeak(LessonRuntimeData action)
        {
            // Actions without a usable description stay silent and keep the current voice.
            if (!action.Description.IsCorrect())
                return;

            var characterType = CharacterType.Narrator;
            var characterGender = CharacterGender.Male;
            // VoiceType 1 uses the doctor voice with the saved doctor gender, 2 a female nurse and
            // 3 a male nurse. Any other value keeps the male narrator.
            switch (action.VoiceType)
            {
                case 1:
                    characterType = CharacterType.Doctor;
                    characterGender = Speaker.SavedDoctorGender;
                    break;
                case 2:
                    characterType = CharacterType.Nurse;
                    characterGender = CharacterGender.Female;
                    break;
                case 3:
                    characterType = CharacterType.Nurse;
                    characterGender = CharacterGender.Male;
                    break;
            }

            _speaker.SetCharacterTypeGender(characterType, characterGender);

            // Fire-and-forget, so the caller goes on without waiting for speech.
            _speaker.SpeakPreloaded(action.Description, characterType).Forget();
        }

        /// <summary>
        /// An already answered heading returns early, but the finally block still runs and advances
        /// with OnAnimationFinishedSync. Only a cancellation skips advancing.
        /// </summary>
        private async UniTaskVoid StartMultiselectProcess(LessonRuntimeData action)
        {
            bool deferCallOnAnimationFinishSync = true;

            try
            {
                if (_dCourseModel.reportInfo.answeredQs.ContainsKey(action.Heading))
                    return;

                // Answers are shuffled, so panel order differs between runs. The index i of each
                // array below refers to the same answer.
                var answers = action.Answers.Shuffle().ToList();
                var answerTexts = new string[answers.Count];
                var existingCheckboxes = new Toggle[answers.Count];
                var hideWarningPanel = false;

                for (var index = 0; index < answers.Count; index++)
                {
                    answerTexts[index] = answers[index].Answer;

                    // Answers with no UiElement get no model checkbox, and their slot in
                    // existingCheckboxes stays null.
                    var checkboxName = answers[index].UiElement;
                    if (string.IsNullOrEmpty(checkboxName))
                        continue;

                    // A name not found in the model leaves the slot null.
                    _existingToggleByName.TryGetValue(checkboxName, out var existingCheckbox);
                    existingCheckboxes[index] = existingCheckbox;

                    var targetModelPosition = answers[index].Object;
                    if (!string.IsNullOrEmpty(targetModelPosition))
                    {
                        var targetTransform = _assetChildren.FirstOrDefault(x => x.name == targetModelPosition);
                        if (targetTransform != null)
                            existingCheckbox.transform.position = _camera.WorldToScreenPoint(targetTransform.position);
                    }

                    // Becomes true as soon as any answer names a UiElement.
                    hideWarningPanel = true;
                }

                // Boxed so the view's callback can set it and the wait below can see the change.
                var done = new Box<bool>(false);

                _dCourseView.SetupMultiselectPanel(
                    answerTexts,
                    existingCheckboxes,
                    hideWarningPanel,
                    () => { done.value = true; },
                    _existingToggleByName,
                    action);

                // Pauses the timeline but leaves narration running, so the question can be read
                // aloud.
                Pause(false);

                ActionSpeak(action);
                _dCourseView.SetScrollHintText(action.Heading);

                // Cancelling a previous wait makes that earlier call skip advancing, so one
                // question cannot advance twice.
                _questionCheckCts?.Cancel();
                _questionCheckCts = new CancellationTokenSource();

                await UniTask.WaitUntil(() => done.value, cancellationToken: _questionCheckCts.Token);
                _speaker.PauseSpeaking();
            }
            catch (Exception e)
            {
                // A cancellation, from a new wait or from a finish, turns off advancing. Other
                // exceptions are logged, and the lesson still advances.
                if (e is OperationCanceledException)
                {
                    deferCallOnAnimationFinishSync = false;
                }
                else
                {
                    Debug.Log("Exception caught => " + e);
                }
            }
            finally
            {
                // Runs on every exit, so panel and checkbox state is reset even after a
                // cancellation.
                _dCourseView.ToggleMultiselectPanel(false);
                ResetTogglePortsColor();
                ResetCheckBoxesColor();
                ResetExistingToggles();

                if (deferCallOnAnimationFinishSync)
                {
                    OnAnimationFinishedSync();
                }
            }
        }

        /// <summary>
        /// Only toggles whose name contains TogglePort are reset to white. It checks the active
        /// view checkboxes plus the active model toggles, when the lookup exists.
        /// </summary>
        private void ResetTogglePortsColor()
        {
            var checkboxes = _dCourseView.checkboxes
                .Where(x => x.isActiveAndEnabled)
                .ToList();

            if (_existingToggleByName is not null)
                checkboxes.AddRange(_existingToggleByName.Values.Where(x => x.isActiveAndEnabled));

            foreach (var toggle in checkboxes)
            {
                if (!toggle.name.Contains("TogglePort"))
                    continue;

                var image = toggle.image.gameObject.GetComponent<Image>();
                if (image != null)
                    image.color = Color.white;
            }
        }

        /// <summary>
        /// Each active checkbox needs at least one child; the first child is used as the checkmark
        /// and turned black.
        /// </summary>
        private void ResetCheckBoxesColor()
        {
            if (!_dCourseView.checkboxes.Any())
                return;

            foreach (var toggle in _dCourseView.checkboxes)
            {
                if (toggle == null || !toggle.gameObject.activeSelf)
                    continue;

                var checkmark = toggle.transform.GetChild(0);

                if (checkmark == null)
                    continue;

                var image = checkmark.GetComponent<Image>();
                if (image != null)
                    image.color = Color.black;
            }
        }

        /// <summary>
        /// Hides every model toggle, so a toggle appears only when the current action shows it
        /// again.
        /// </summary>
        private void ResetExistingToggles()
        {
            if (_existingToggleByName == null)
                return;

            foreach (var toggle in _existingToggleByName.Values
                         .Where(toggle => toggle != null && toggle.gameObject != null))
            {
                toggle.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Overwrites any earlier value for the question. A recorded heading makes the question
        /// methods skip that question later.
        /// </summary>
        public void SetAnswer(string question, bool value)
        {
            _dCourseModel.reportInfo.answeredQs[question] = value;
        }

        /// <summary>
        /// Hides every model button and turns its outline off. An Outline with offset (3, -3) is
        /// added to a button the first time it has none.
        /// </summary>
        private void ResetExistingButtons()
        {
            if (_existingButtonByName == null || _existingButtonByName.IsEmpty())
                return;

            foreach (var button in _existingButtonByName.Values
                         .Where(button => button != null && button.gameObject != null))
            {
                button.gameObject.SetActive(false);
                var currentOutline = button.gameObject.GetComponent<Outline>();

                if (currentOutline == null)
                {
                    currentOutline = button.gameObject.AddComponent<Outline>();
                    currentOutline.effectDistance = new Vector2(3, -3);
                }

                currentOutline.enabled = false;
            }
        }

        /// <summary>
        /// Does nothing when already paused, so a second call does not overwrite pauseTime. With
        /// isSpeakingPause false, narration keeps playing during questions and the continue button.
        /// </summary>
        private void Pause(bool isSpeakingPause = true)
        {
            if (_dCourseModel == null)
                return;

            if (_dCourseModel.isPaused)
                return;

            if (_playableDirector != null)
            {
                _playableDirector.Pause();
                _dCourseModel.pauseTime = _playableDirector.time;
            }

            _dCourseView.SetPlaySprite(true);

            if (isSpeakingPause)
                _speaker.PauseSpeaking();

            _dCourseModel.isPaused = true;
        }

        /// <summary>
        /// Going back from 0 replays action 0, and going forward from the last action finishes.
        /// Otherwise the index moves, and an action with no segment whose heading is already
        /// answered is skipped by recursing. Example: going forward from 2 with action 3 answered
        /// and end time 0 lands on 4.
        /// </summary>
        private void ChangeAction(bool isForward)
        {
            Pause();

            // Set before any branch so the Play calls below restart the action instead of
            // resuming.
            _dCourseModel.isFinished = true;

            if (_dCourseModel.currentActionIndex == 0 && !isForward)
            {
                Play();
                return;
            }

            if (_dCourseModel.currentActionIndex + 1 >= _dCourseModel.maxActions && isForward)
            {
                Finish().Forget();
                return;
            }

            _dCourseModel.currentActionIndex = !isForward ? _dCourseModel.currentActionIndex - 1 : _dCourseModel.currentActionIndex + 1;

            var newCurrentAction = _complexActions[_dCourseModel.currentActionIndex];
            if (newCurrentAction.AnimationEndTime == 0 && _dCourseModel.reportInfo.answeredQs.ContainsKey(newCurrentAction.Heading))
            {
                ChangeAction(isForward);
                return;
            }

            OnActionChanged?.Invoke(_dCourseModel.currentActionIndex);

            Play();
        }

        /// <summary>
        /// Only moves the director and stores the end time. The control instruction generated for
        /// the current action is started fire-and-forget.
        /// </summary>
        private void PlayAnimation(double startTime, double endTime)
        {
            if (_playableDirector != null)
                _playableDirector.time = startTime;

            _dCourseModel.animEndTime = endTime;

            var currentAction = _complexActions[_dCourseModel.currentActionIndex];

            _currentInstruction =
                ControlInstruction.Generate(this, currentAction.Control, currentAction.ControlText, _speaker);
            _currentInstruction.Play().Forget();
        }

        /// <summary>
        /// Needs a usable heading, exactly four answers and no recorded answer. Otherwise it
        /// returns, and the finally block advances at once.
        /// </summary>
        private async UniTask ClassicQuestionCheck(LessonRuntimeData currentAction)
        {
            bool deferCallOnAnimationFinishSync = true;

            try
            {
                var question = currentAction.Heading;
                var clickAnswers = currentAction.Answers;

                if (!question.IsCorrect() || clickAnswers.Count != 4 ||
                    _dCourseModel.reportInfo.answeredQs.ContainsKey(question))
                    return;

                // Sorting by a fresh Guid for each answer gives a random order.
                var questionAnswers = clickAnswers
                    .OrderBy(_ => Guid.NewGuid())
                    .ToList();

                _dCourseView.SetScrollHintText(question);

                _dCourseView.SetAnswers(questionAnswers);
                _dCourseView.ShowQuestionPanel(true);

                ActionSpeak(currentAction);

                Pause(isSpeakingPause: false);

                _classicQuestionCheckCts?.Cancel();
                _classicQuestionCheckCts = new CancellationTokenSource();

                // WaitUntil checks the view's isAnswered every frame until it is true or the token
                // is cancelled.
                await UniTask.WaitUntil(() => _dCourseView.isAnswered, cancellationToken: _classicQuestionCheckCts.Token);
                _speaker.PauseSpeaking();

                // Reset so the next question waits for a new answer.
                _dCourseView.isAnswered = false;

                // The ContainsKey check above keeps Add away from a duplicate key.
                _dCourseModel.reportInfo.answeredQs.Add(question, _dCourseView.isCorrectAnswer);
            }
            catch (Exception e)
            {
                if (e is OperationCanceledException)
                {
                    deferCallOnAnimationFinishSync = false;
                }
                else
                {
                    Debug.Log("Exception caught => " + e);
                }
            }
            finally
            {
                _dCourseView.ShowQuestionPanel(false);

                if (deferCallOnAnimationFinishSync)
                {
                    OnAnimationFinishedSync();
                }
            }
        }

        /// <summary>
        /// Called after ScrollTimeline has set isFinished, so Play restarts the chosen action.
        /// </summary>
        private void SetTimeline()
        {
            Play();
        }

        /// <summary>
        /// Picks the last action whose segment ends at or before val. Example: end times 0, 3, 0, 8
        /// with val 5 give index 1; val 2 gives -1, which becomes 0. Nothing plays until
        /// SetTimeline.
        /// </summary>
        private void ScrollTimeline(float val)
        {
            Pause();

            var lastIndex =
                _complexActions.FindLastIndex(x => x.AnimationEndTime > 0 && x.AnimationEndTime <= val);

            _dCourseModel.currentActionIndex = lastIndex == -1 ? 0 : lastIndex;

            OnActionChanged?.Invoke(_dCourseModel.currentActionIndex);

            _dCourseModel.isFinished = true;
        }

        /// <summary>
        /// The index is not checked here. StartProcess ignores an index out of range, but
        /// OnActionChanged still receives it.
        /// </summary>
        public void LaunchActionByIndex(int actionIndex)
        {
            Pause();

            _dCourseModel.currentActionIndex = actionIndex;

            OnActionChanged?.Invoke(_dCourseModel.currentActionIndex);

            _dCourseModel.isFinished = true;
            Play();
        }

        private void ControlVolume()
        {
            // Switches the global volume between 0 and 1 and updates the icon to match.
            var isOn = AudioListener.volume == 0;
            AudioListener.volume = isOn ? 1 : 0;
            _dCourseView.SetVolumeIcon(!isOn);
        }

        public void FinishCourseIfActive()
        {
            if (_isInit)
            {
                FinishWithoutSwitchingLevel();
            }
        }

        /// <summary>
        /// Only lessons are handled, and FetchAsync rejects every other case.
        /// </summary>
        public bool Matches(Case @case) => @case is LessonSelectorData;
        
        /// <summary>
        /// Runs the launch downloads without creating anything: scene and model, runtime data, then
        /// speech. The first error returns early, and the course is marked cached, not forced, only
        /// when all three succeed.
        /// </summary>
        public async UniTask<Res> FetchAsync(Case @case, CancellationToken cancellationToken)
        {
            if (!Matches(@case))
                return "Unsupported case";
            
            var lesson = (LessonSelectorData)@case;
            var sceneKey = lesson.GetLocationKey();

            if (!sceneKey.IsCorrect())
                return $"Course addressable location key {sceneKey} is null or empty";

            var prefetchRes = await PrefetchSceneAndModel(sceneKey, $"DC{lesson.id}", cancellationToken);
            
            if (prefetchRes.IsErr(out var e0))
                return e0;
            
            var runtimeDataRes = await GetLessonRuntimeData(
                _titleData.S3Config.BooksConfig.GetBooksCurrentPath(),
                lesson.id,
                cancellationToken
            );

            if (runtimeDataRes.IsErr(out var e1, out var actions))
                return e1;
            
            var preLoadBodySpeechRequests = actions
                .Where(action => action.Description.IsCorrect())
                .Select(action => action.Description)
                .ToHashSet()
                .Select((description) => Speaker.SpeechLoadRequestFromCharacter(description, _language.CurrentLanguage))
                .ToList();

            // Unlike a launch, a speech preload error fails the prefetch here.
            var downloadSpeechResult = await _speaker.PreloadSpeech(preLoadBodySpeechRequests, cancellationToken: cancellationToken);
            
            if (downloadSpeechResult.IsErr(out var e2))
            {
                return e2;
            }
            
            CaseCache.AddCachedCourse(lesson.id, _language.CurrentLanguage, isForced: false);
            
            return Res.Ok();
        }
    }
}
