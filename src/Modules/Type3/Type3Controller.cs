/*
 * Runs one type-3 scenario from launch to finish. Launch starts preloading speech audio while the
 * location and model load, waits for the audio, and then InitController builds the mode processor,
 * speakers, texts, state map, estimator, input processor, interactables and status manager from
 * the book database rows whose IdScenario matches. While the scenario runs, Update and FixedUpdate
 * tick the speaker queue and input processor, and state changes pass through
 * UpdateStatesWithDictionary into the StatesUpdated delegate, which feeds the estimator. Finish
 * generates a report, then CleanUpController releases what InitController built, and control
 * returns to the start scene. The _running flag gates per-frame work, the select loop and Finish
 * itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core;
using Core.Api.Tts;
using Core.Blackout;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.CorrectnessIndicator;
using Core.Debriefing;
using Core.PF;
using Core.PlayerManager;
using Core.ReportViewer;
using Core.ScenarioSelector;
using Core.Selector;
using Core.Signals;
using Core.SpeechKit;
using Core.Statistics;
using Core.Type3;
using Cysharp.Threading.Tasks;
using Core.Api.Files.Download;
using Modules.Type3.Common;
using Modules.Type3.Estimate;
using Modules.Type3.Interactables;
using Modules.Type3.Interactables.InputProcessors;
using Modules.Type3.Interactables.States;
using Modules.Type3.Interactables.Visuals;
using Modules.Type3.ModeProcessors;
using Modules.Type3.Speakers;
using Modules.Type3.Statuses;
using Modules.Type3.View;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Zenject;
using Action = System.Action;

namespace Modules.Type3
{
    /// <summary>
    /// The view must sit on the same GameObject, because Awake fetches it with GetComponent and
    /// calls Init on it at once. The class is abstract and holds the launch, state and teardown
    /// flow.
    /// </summary>
    [RequireComponent(typeof(IType3View))]
    public abstract class Type3Controller : ScenarioControllerBase
    {
        [Inject] private readonly BookDatabase _bookDatabase;
        [Inject] private readonly Language _language;
        [Inject] private IBlackout _blackout;
        [Inject] private ICorrectnessIndicator _correctnessIndicator;
        [Inject] private Speaker _speaker;
        [Inject] private DbRef _dbRef;
        [Inject] private StatisticsManager _statisticsManager;
        [Inject] private PlayfabService _playfab;
        [Inject] private ReportController _reportController;
        [Inject] protected IPlayerManager PlayerManager;
        [Inject] private IScenarioSelectorController _scenarioSelectorController;
        [Inject] private DebriefingController _debriefingController;
        [Inject] private ISingleTextFileLoader _singleTextFileLoader;
        [SerializeField] public PointSphere type3PointSpherePrefab;
        [SerializeField] private Type3ReportGenerator reportGenerator;
        /// <summary>
        /// May be left unassigned; the value goes unchanged to SpeakersManager.
        /// </summary>
        [Header("Can be empty")] [SerializeField] public Subtitles subtitles;


        // Shared references
        protected System.Action<FreeAction> InitializationAction;
        /// <summary>
        /// InitController invokes this without a null check, so it must be assigned before a launch
        /// reaches setup.
        /// </summary>
        protected Func<InputProcessor> CreateInputProcessorAction;
        /// <summary>
        /// Receives the states that just changed and the full state map after the change.
        /// InitController subscribes the estimator, and CleanUpController sets the delegate to
        /// null, which drops every subscriber.
        /// </summary>
        public Action<IReadOnlyDictionary<string, string>, IReadOnlyDictionary<string, string>> StatesUpdated;
        /// <summary>
        /// Fires StatesUpdated with an empty change set, so listeners can re-evaluate against the
        /// current States without any new change.
        /// </summary>
        public Action EmptyStatesUpdate;
        /// <summary>
        /// Maps text id to text value for the current scenario; ShowSelect reads stage titles and
        /// answer labels from it.
        /// </summary>
        private Dictionary<string, string> _texts;

        public IReadOnlyDictionary<string, string> Texts => _texts;
        public StatusManager StatusManager;
        public SpeakersManager SpeakersManager;
        public Estimator Estimator;
        public InputProcessor InputProcessor;
        /// <summary>
        /// Held from InitController until cleanup; Finish reads its id for logging and passes it to
        /// the report generator.
        /// </summary>
        protected ScenarioSelectorData CurrentScenario;

        [NonSerialized] public GameObject Model;
        [NonSerialized] public IType3View view;
        /// <summary>
        /// Tracked so that CleanUpController can put the held object back under Model before the
        /// model instance is released.
        /// </summary>
        private GameObject _objectInHand;
        /// <summary>
        /// Set after the audio wait in launch and cleared partway through Finish. It gates Update,
        /// FixedUpdate, the ShowSelect wait and repeated Finish calls.
        /// </summary>
        private bool _running;

        /// <summary>
        /// Null before InitController and after cleanup; in those states UpdateStatesWithDictionary
        /// does nothing.
        /// </summary>
        private Dictionary<string, string> _states;
        public IReadOnlyDictionary<string, string> States => _states;

        [NonSerialized] public TextMeshProUGUI wallHint;

        public ModeProcessor modeProcessor;
        public Type3Functions functions;
        /// <summary>
        /// Taken once the status manager exists; the report generator receives it as the session
        /// start.
        /// </summary>
        private DateTime _lastStartTime;

        /// <summary>
        /// Raised after InitController completes, before the timer signal is sent.
        /// </summary>
        public event Action PostLaunch;

        /// <summary>
        /// Raised for each remaining interactable during cleanup, before its component is
        /// destroyed.
        /// </summary>
        public event Action<Interactable> CleanInteractable;

        /// <summary>
        /// Raised early in Finish, before the mode is read and before any teardown.
        /// </summary>
        public event Action PreFinish;

        /// <summary>
        /// Raised with the new object before _objectInHand is replaced.
        /// </summary>
        public event Action<GameObject> PreChangeObjectInHand;

        /// <summary>
        /// Registers this controller with the scenario selector, binds the view, and builds the two
        /// delegates that capture this instance.
        /// </summary>
        protected void Awake()
        {
            _scenarioSelectorController.AddScenarioController(this);
            view = GetComponent<IType3View>();
            view.Init(this);
            // States is read when the delegate runs, not when it is built, so listeners always
            // receive the map as it stands at that moment.
            EmptyStatesUpdate = () => { StatesUpdated?.Invoke(new Dictionary<string, string>(), States); };
            InitializationAction = freeAction =>
                Interactable.AddActionToPointMenu<Interactable>(freeAction, this, view, PlayerManager);
        }

        /// <summary>
        /// IsLoading stays true across the whole launch, including the audio wait and controller
        /// setup.
        /// </summary>
        public override async UniTask<ICaseLoadStatus> Launch(ScenarioSelectorData scenario, CaseMode launchingMode,
            ArrayList args)
        {
            IsLoading = true;
            var launchStatus = await LaunchInternal(scenario, launchingMode);
            IsLoading = false;
            return launchStatus;
        }

        /// <summary>
        /// The speech preload starts without being awaited, so audio downloads while the scene and
        /// model load. If the model fails, the download is cancelled and the failure is returned.
        /// Afterwards, the cancel button cancels both the download and the setup token. Either
        /// cancellation surfaces as OperationCanceledException, which becomes an Aborted status.
        /// </summary>
        private async UniTask<ICaseLoadStatus> LaunchInternal(ScenarioSelectorData scenario, CaseMode launchingMode)
        {
            Debug.Log(
                $"[Launcher] Started Type3 scenario -> ID: {scenario.id} Name: {scenario.name}.");

            // Records module, id, name and mode for the session, for example "TYPE3 - ID: 12 |
            // Name: Demo | Mode: Mastering".
            SessionData.Set(SessionData.Key.CurrentModule, $"TYPE3 - ID: {scenario.id} | Name: {scenario.name} | Mode: {launchingMode.ToString()}");

            ShowLoadingLogSignal.Send("Loading");
            var speechPreloadRequests = GetSpeechLoadRequests(scenario.id);

            // A separate source, so a model failure can stop the download before cts exists.
            var downloadAudioCts = new CancellationTokenSource();
            var audioLoadingShown = new Box<bool>(false);
            var audioDownloadTask = _speaker.PreloadSpeech(speechPreloadRequests, audioHash =>
            {
                ShowLoadingLogSignal.Send($"Media loaded: {audioHash}");
            }, progressPercentage =>
            {
                loading.SetProgress("", progressPercentage);
            }, downloadAudioCts.Token);

            view.Toggle(true);
            ShowLoadingLogSignal.Send("Preparing graphics");
            var modelLoadStatus =
                await LoadSceneAndModel(
                    scenario.GetLocationKey(),
                    scenario.GetModelKey(),
                    false,
                    null);

            // A failed model load ends the launch early: _running stays false and no setup runs.
            if (modelLoadStatus is FailedLoadStatus failedModelLoadResult)
            {
                downloadAudioCts.Cancel();
                return failedModelLoadResult;
            }

            // The as-cast expects every non-failed status to be a SuccessModelLoadStatus.
            Model = (modelLoadStatus as SuccessModelLoadStatus).Model;
            var cts = new CancellationTokenSource();
            try
            {
                loading.SetTitle(TextData.Get(420));
                loading.SetCancelButton(() =>
                {
                    downloadAudioCts.Cancel();
                    cts.Cancel();
                });
                // The progress counter runs from zero up to the number of distinct speech
                // requests.
                loading.SetProgressCount(0, speechPreloadRequests.Count);
                audioLoadingShown.value = true;
                ShowLoadingLogSignal.Send("Awaiting media loading");
                // AttachExternalCancellation lets the cancel button end this wait with
                // OperationCanceledException. A download error is only logged, so the launch goes
                // on without that audio.
                var audioDownloadResult = await audioDownloadTask.AttachExternalCancellation(cts.Token);
                audioDownloadResult.MatchErr(err => { Debug.LogError($"Predownload error: {err}"); });
                // From here on, Update and FixedUpdate stop returning early.
                _running = true;
                ShowLoadingLogSignal.Send("Preparing data");
                await InitController(scenario, launchingMode, cts.Token);
                PostLaunch?.Invoke();
                StartTimerSignal.Send();

                var hideTask = await _blackout.ShowAndGetHideTask();
                hideTask.FireOperation();
                // The scenario is cached for the current language only after setup has succeeded.
                CaseCache.AddCachedScenario(scenario.id, _language.CurrentLanguage);

                return new SuccessCaseLoadStatus();
            }
            catch (OperationCanceledException)
            {
                return new FailedLoadStatus("", FailedLoadStatus.ErrorType.Aborted);
            }
        }

        /// <summary>
        /// Builds the audio to preload: hints voiced by the hint speaker, plus every speech line
        /// named in the scenario's initial functions and free-action functions, each voiced by its
        /// speaker. Speakers come from the initial row's declarations, each split into id, type
        /// flag and gender number. For example, values ("Nurse","A","1") map Nurse to (Actor,
        /// Female). Values ("Bob","P","x") map Bob to (Patient, Male), because any flag but "A"
        /// gives Patient and an unparsable number gives Male. Duplicate ids make ToDictionary
        /// throw.
        /// </summary>
        private List<SpeechLoadRequest> GetSpeechLoadRequests(string scenarioId)
        {
            var requests = new List<SpeechLoadRequest>();
            var data = _bookDatabase.type3Data.Initial.FirstOrDefault(x => x.IdScenario == scenarioId);

            var speakers = data.Speakers
                .ToDictionary(declaration => declaration.Get3ValuesFromString().Item1, declaration =>
                {
                    var (_, speakerGenderString, speakerNumberString) = declaration.Get3ValuesFromString();
                    var speakerType = speakerGenderString == "A" ? CharacterType.Actor : CharacterType.Patient;
                    var speakerGender = int.TryParse(speakerNumberString, out var speakerGenderInt)
                        ? speakerGenderInt == 0
                            ? CharacterGender.Male
                            : CharacterGender.Female
                        : CharacterGender.Male;
                    return (speakerType, speakerGender);
                })!;

            // Player is always present and uses the saved doctor gender, so speech functions may
            // name Player without a declaration.
            speakers["Player"] = (CharacterType.Player, Speaker.SavedDoctorGender);

            // Only the first initial function containing set_hint_speaker counts. Every non-empty
            // hint in the scenario's check table is voiced by the speaker it names.
            var functionSetHintSpeaker = data.Functions.FirstOrDefault(function =>
                function.Contains("set_hint_speaker"));
            if (!string.IsNullOrEmpty(functionSetHintSpeaker))
            {
                // The second comma field is the speaker id, for example "set_hint_speaker,Nurse"
                // gives "Nurse"; an id missing from speakers throws KeyNotFoundException.
                var speakerId = functionSetHintSpeaker.Split(',')[1];
                var (characterSpeakerType, characterSpeakerGender) = speakers[speakerId];
                var requestsToAdd = _bookDatabase.type3Data.CheckTable.Where(x =>
                        x.IdScenario == scenarioId && !string.IsNullOrEmpty(x.Hint))
                    .Select(x => x.Hint).ToList()
                    .Select(hint =>
                        Speaker.SpeechLoadRequestFromCharacter(
                            hint,
                            _language.CurrentLanguage,
                            characterSpeakerType,
                            characterSpeakerGender)
                    );
                requests.AddRange(requestsToAdd);
            }

            // Gathers both Functions and PostFunctions of the scenario's free actions, skipping
            // null or empty arrays.
            var freeActions = _bookDatabase.type3Data.FreeActions.Where(x => x.IdScenario == scenarioId).ToList();
            var preFreeActionsSpeechHashes = freeActions
                .Where(x => x.Functions is {Length: > 0})
                .SelectMany(x => x.Functions)
                .ToList();
            preFreeActionsSpeechHashes.AddRange(freeActions
                .Where(x => x.PostFunctions is {Length: > 0})
                .SelectMany(x => x.PostFunctions)
            );

            // Only entries containing "speech" name lines to voice; the scenario's initial
            // functions are added to the same list.
            var textHashes = preFreeActionsSpeechHashes.Where(x => x.Contains("speech")).ToList();
            textHashes.AddRange(_bookDatabase.type3Data.Initial.Where(x => x.IdScenario == scenarioId)
                .SelectMany(x => x.Functions)
                .Where(x => x.Contains("speech"))
            );

            if (textHashes.Any())
            {
                var texts = _bookDatabase.type3Data.Texts.Where(x => x.IdScenario == scenarioId).ToList();
            
                textHashes.ForEach(speechFunction =>
                {
                    // After the function name, the fields must come in speaker and text-id pairs.
                    // For example, "speech,Nurse,5,Player,6" requests text 5 in the Nurse's voice
                    // and text 6 in the Player's voice.
                    var speakerSpeechIndexPairs = speechFunction.Split(',')[1..];
                    for (var textIndex = 0; textIndex < speakerSpeechIndexPairs.Length; textIndex += 2)
                    {
                        var speaker = speakerSpeechIndexPairs[textIndex];
                        var speechTextIndex = speakerSpeechIndexPairs[textIndex + 1];
                        // An unknown text id leaves speechText null, and the null is passed on
                        // unchanged.
                        var speechText = texts.FirstOrDefault(x => x.Id == speechTextIndex)
                            ?.Value;
                        var (charactersType, characterGender) = speakers[speaker];
                        requests.Add(Speaker.SpeechLoadRequestFromCharacter(speechText,
                            _language.CurrentLanguage,
                            charactersType,
                            characterGender));
                    }
                });
            }

            // Distinct drops repeated requests by SpeechLoadRequest equality, so a line spoken
            // several times is counted and loaded once.
            requests = requests.Distinct().ToList();
            return requests;
        }

        /// <summary>
        /// Order matters here. The state map exists before the Estimator, which keeps a reference
        /// to it. Free actions are attached before interactables are collected. The estimator
        /// subscribes to StatesUpdated before the initial states are applied, so it sees them.
        /// Initial functions run after the initial states, and UpdateCurrentActions runs last.
        /// </summary>
        private async UniTask InitController(ScenarioSelectorData scenario, CaseMode scenarioMode,
            CancellationToken token)
        {
            CurrentScenario = scenario;
            modeProcessor = ModeProcessor.Create(scenarioMode, this, _correctnessIndicator);

            var initialTsv = _bookDatabase.type3Data.Initial.FirstOrDefault(x => x.IdScenario == scenario.id);
            SpeakersManager = new SpeakersManager(initialTsv.Speakers, subtitles, _speaker,
                PlayerManager.GetLookTarget());
            // GameObject.Find returns null when no active object has this name, so the call needs
            // an active PlayerAnimator in the scene.
            GameObject.Find("PlayerAnimator").SetActive(false);
            // Duplicate text ids within one scenario make ToDictionary throw.
            _texts = _bookDatabase.type3Data.Texts.Where(x => x.IdScenario == scenario.id)
                .ToDictionary(text => text.Id, text => text.Value);

            _states = new Dictionary<string, string>();
            // States returns the same instance as _states, so later writes are visible to the
            // estimator.
            Estimator = new Estimator(_bookDatabase.type3Data.CheckTable.Where(x => x.IdScenario == scenario.id),
                States, this);

            var freeActions = _bookDatabase.type3Data.FreeActions.Where(x => x.IdScenario == scenario.id).ToList();
            InputProcessor = CreateInputProcessorAction.Invoke();


            freeActions.ForEach(InitializationAction);
            // Includes inactive objects, and runs after the free actions have been attached to
            // interactables.
            Interactables = UnityEngine.Object.FindObjectsByType<Interactable>(FindObjectsInactive.Include,
                FindObjectsSortMode.None).ToList();

            ShowLoadingLogSignal.Send("Launching processes");
            StatusManager = await StatusManager.Create(_singleTextFileLoader,
                this,
                initialTsv.Statuses,
                _bookDatabase.type3Data.StatusTransitions.Where(x => x.IdScenario == scenario.id).ToList(),
                _dbRef, token);
            _lastStartTime = DateTime.Now;


            // Only the changed states are passed to the estimator, not the full map.
            StatesUpdated += (updatedStates, _) => { Estimator.TryPerformActionByStateUpdate(updatedStates); };
            UpdateStatesWithStrings(initialTsv.States);
            functions = new Type3Functions(freeActions, initialTsv, PlayerManager);
            functions.Execute(initialTsv.Functions, this);
            Estimator.UpdateCurrentActions();
        }

        /// <summary>
        /// Releases what InitController and launch built. An exception from any step is logged and
        /// skips the steps after it. The null-conditional calls let it run when setup stopped
        /// partway.
        /// </summary>
        private void CleanUpController()
        {
            try
            {
                StatusManager?.StopDaemons();
                StatusManager = null;
                modeProcessor = null;
                CurrentScenario = null;
                view?.Toggle(false);
                StatesUpdated = null;
                _states = null;
                _texts = null;
                SpeakersManager?.Stop();
                SpeakersManager = null;
                Estimator = null;
                if (wallHint != null)
                {
                    wallHint.text = "";
                }

                wallHint = null;

                // Reparenting puts the held object back under Model, so it goes with the model
                // instance that Addressables.ReleaseInstance removes next.
                if (_objectInHand != null)
                {
                    if (Model != null)
                    {
                        _objectInHand.transform.SetParent(Model.transform);
                    }

                    _objectInHand = null;
                }

                if (Model != null)
                {
                    Addressables.ReleaseInstance(Model);
                }

                // Unity's null comparison skips components that are already destroyed. Only the
                // Interactable component is destroyed, not its GameObject.
                foreach (var interactable in Interactables
                             .Where(x => x != null))
                {
                    CleanInteractable?.Invoke(interactable);
                    Destroy(interactable);
                }

                Interactables?.Clear();
                InputProcessor = null;
                functions = null;
            }
            catch (Exception e)
            {
                Debug.LogError(
                    $"[Type3Controller] Exception when clean up controller. Check next logs...{e}");
            }
        }

        /// <summary>
        /// Returns at once when not running, so a second call does nothing. The report is generated
        /// first, because the generator reads the Estimator, which cleanup sets to null. A frame
        /// yield follows cleanup, then debriefing is prepared and the start scene is loaded. Any
        /// exception resets the blackout and loading screen, shows a warning and opens the training
        /// module, and IsLoading is always cleared.
        /// </summary>
        public override async UniTask Finish(bool isWithDebriefing = true, string critical = null,
            CancellationToken token = new())
        {
            if (!_running)
            {
                return;
            }

            IsLoading = true;

            CaseControllerFinishedSignal.Send();

            Debug.Log($"[Type3Controller] Started finish for ID: {CurrentScenario.id}");

            try
            {
                Debug.Log($"[Type3Controller] Set session data");
                _blackout.Reset();
                loading.Show(TextData.Get(210));
                PreFinish?.Invoke();

                Debug.Log($"[Type3Controller] Get mode");
                var mode = modeProcessor.GetMode();

                // Cleared after the mode is read, which stops per-frame ticking and ends any
                // pending ShowSelect wait.
                _running = false;
                if (isWithDebriefing)
                {
                    // The Algo report and debriefing are chosen only in Mastering mode when the
                    // user has not asked to see statistics. For example, Mastering with the flag
                    // false gives Algo, while the flag true or any other mode gives Primary.
                    var notUserRequest = !SessionData.Get<bool>(SessionData.Key.UserRequestStatisticsShow);
                    var genAlgo = mode == CaseMode.Mastering && notUserRequest;

                    if (genAlgo)
                    {
                        await reportGenerator.Algo(
                            token,
                            CurrentScenario,
                            _playfab.AuthData?.UserName,
                            Estimator,
                            _lastStartTime, mode);
                    }
                    else
                    {
                        await reportGenerator.Primary(
                            token,
                            CurrentScenario,
                            _playfab.AuthData?.UserName,
                            Estimator,
                            _lastStartTime, mode);
                    }


                    CleanUpController();
                    await UniTask.Yield(token);

                    if (genAlgo)
                    {
                        _debriefingController.InitAlgo();
                    }
                    else
                    {
                        _debriefingController.Init(mode);
                    }
                }
                else
                {
                    Debug.Log($"[Type3Controller] CleanUp controller");
                    CleanUpController();
                }

                await _sceneLoader.InitStartScene();

                Debug.Log($"[Type3Controller] Activate blackout");
                var hideBlackoutTask = await _blackout.ShowAndGetHideTask();
                Debug.Log($"[Type3Controller] Hide loading");
                loading.Hide();
                Debug.Log($"[Type3Controller] Hide blackout");
                hideBlackoutTask.FireOperation();
                // The debriefing popup opens only when the debriefing controller was initialized;
                // otherwise the training module is shown.
                if (_debriefingController.isInit)
                {
                    MainMenuShowPopupSignal.Send(MainMenuPopupId.Debriefing);
                }
                else
                {
                    MainMenuShowModuleSignal.Send(MainMenuModuleId.Training);
                }
                StartClockSignal.Send();

                Debug.Log($"[Type3Controller] Successfully finished");
            }
            catch (Exception e)
            {
                Debug.LogError(
                    $"[Report generating exceptions] Can't finish scenario - unexpected exception. Check next logs...{e}");
                _blackout.Reset();
                loading.Hide();
                ShowWarningSignal.Send(new Warning1Config(TextData.Get(432)));
                MainMenuShowModuleSignal.Send(MainMenuModuleId.Training);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public void ChangeObjectInHand(GameObject newObject)
        {
            PreChangeObjectInHand?.Invoke(newObject);
            _objectInHand = newObject;
        }

        public override bool IsRunning()
        {
            return _running;
        }

        public override IEnumerable<string> GetSupportedScenarioTypes()
        {
            return new[] {"3"};
        }

        /// <summary>
        /// Each string splits into a name and a value. A null sequence is ignored, and a name
        /// repeated within one call makes ToDictionary throw.
        /// </summary>
        public void UpdateStatesWithStrings(IEnumerable<string> newStatesStrings)
        {
            if (newStatesStrings == null)
            {
                return;
            }

            var newStates = newStatesStrings.ToDictionary(ns => ns.Get2ValuesFromString().Item1,
                ns => ns.Get2ValuesFromString()
                    .Item2);
            UpdateStatesWithDictionary(newStates);
        }

        /// <summary>
        /// Each pair overwrites any earlier value, even an equal one, and is still reported as
        /// changed. Nothing happens before setup, after cleanup, or for an empty change set.
        /// </summary>
        private void UpdateStatesWithDictionary(Dictionary<string, string> newStates)
        {
            if (States == null || newStates == null || newStates.Count <= 0)
            {
                return;
            }

            newStates.ForEach(effect => { _states[effect.Key] = effect.Value; });
            StatesUpdated?.Invoke(newStates, States);
        }

        /// <summary>
        /// Walks the stages in order, opening the source interactable and showing shuffled answers
        /// for each one. A stage ends when an answer is picked, the interactable leaves its open
        /// state, or the scenario stops running. Any unanswered stage aborts the whole select,
        /// invoking the abort action only while the scenario is still running. After all stages are
        /// answered, a self-check mode may reject the states; otherwise they are applied and the
        /// finish action runs.
        /// </summary>
        public async UniTaskVoid ShowSelect(Type3Functions.SelectInstructions instructions,
            InteractableAction sourceInteractableAction)
        {
            var stageIndex = 0;
            while (stageIndex < instructions.Stages.Count)
            {
                var stage = instructions.Stages[stageIndex];
                sourceInteractableAction.Interactable.SetState(InputProcessor.CreateOpenState(sourceInteractableAction
                    .Interactable));
                var stageFinished = false;
                var options = new List<(string text, Action action)>();
                // Ordering by a fresh Guid for each item shuffles the answers on every showing.
                foreach (var answerId in stage.StateValueOptions.OrderBy(_ => Guid.NewGuid()))
                {
                    options.Add((Texts[answerId], () =>
                    {
                        stageFinished = true;
                        view.HideSelect();
                        sourceInteractableAction.Interactable.SetState(
                            InputProcessor.CreateAvailableState(sourceInteractableAction.Interactable));
                        stage.StateValue = answerId;
                    }));
                }

                await UniTask.NextFrame();
                view.ShowSelect(Texts[stage.Title], options, sourceInteractableAction.Interactable,
                    stageIndex == 0);
                await UniTask.WaitUntil(() =>
                {
                    // Leaving the open state, for example by moving away, ends the stage without
                    // an answer.
                    var isFinishedBecausePlayerFlewAway =
                        !sourceInteractableAction.Interactable.IsInState<OpenState>();
                    return !_running || isFinishedBecausePlayerFlewAway || stageFinished;
                });

                if (!stageFinished)
                {
                    if (_running)
                    {
                        TryInvokeActionById(instructions.ActionIdToInvokeOnAbort);
                    }

                    return;
                }

                stageIndex++;
            }

            // The answers stored in StateValue become the new states.
            var newStates = instructions.StagesStatesToDictionary();

            if (modeProcessor is SelfcheckProcessor selfcheckProcessor &&
                !selfcheckProcessor.CanUpdateStates(newStates))
            {
                return;
            }

            UpdateStatesWithDictionary(newStates);
            TryInvokeActionById(instructions.ActionIdToInvokeOnFinish);
        }

        /// <summary>
        /// Searches every action of every interactable for the first one whose free-action id
        /// matches; an unknown id does nothing. The callback is started and not awaited.
        /// </summary>
        private void TryInvokeActionById(string actionId)
        {
            var actionToInvoke = Interactables.SelectMany(interactable => interactable.AllActions)
                .FirstOrDefault(interactableAction => interactableAction.FreeAction.IdAction == actionId);
            if (actionToInvoke == null)
            {
                return;
            }

            actionToInvoke.ActionCallbackAsync().Forget();
        }

        /// <summary>
        /// When the checkup has contact points, its details are shown with the pulse tag replaced
        /// by the status manager's name and value for checkup "7774". Otherwise only the name is
        /// shown.
        /// </summary>
        public async UniTaskVoid ShowCheckUp(string checkUpId)
        {
            var checkUp = _dbRef.CheckUpsRef.CheckUpsById[checkUpId];
            if (checkUp.ContactPointNames.Any())
            {
                var title = checkUp.Name;
                var description = checkUp.Details.OrElse(string.Empty);
                description = description.Replace("<pulse translate=\"no\">",
                    StatusManager.GetCheckupNameAndValue("7774"));
                view.ShowExam(title, description, Opt<(string, UnityEngine.Object)>.None());
            }
            else
            {
                var title = checkUp.Name;
                view.ShowExam(title, null, Opt<(string, UnityEngine.Object)>.None());
            }
        }

        /// <summary>
        /// Advances the speaker queue once per rendered frame while running.
        /// </summary>
        private void Update()
        {
            if (!_running)
            {
                return;
            }

            SpeakersManager.UpdateQueue();
        }

        /// <summary>
        /// Ticks input processing at the physics rate while running.
        /// </summary>
        private void FixedUpdate()
        {
            if (!_running)
            {
                return;
            }

            InputProcessor.Update();
        }

        /// <summary>
        /// Starts as an empty list, so a cleanup before any launch has nothing to loop over.
        /// InitController refills it and cleanup clears it.
        /// </summary>
        public List<Interactable> Interactables { get; private set; } = new();
    }
}
