/*
 * Runs one communication scenario from launch to finish. Launch wraps LaunchInternal in the
 * loading flag. LaunchInternal checks the case data and, outside learning mode, secures a
 * speech-recognition language pack. It then loads the scene, model and runtime data, fills the
 * shared data and module providers, pre-downloads speech, poses the patient and starts the timer.
 * Finish takes an olympiad or default path: it builds a report, clears the modules, reloads the
 * start scene and opens a main-menu module. FetchAsync reuses the same loaders and the speech
 * pre-download in background mode, so a later launch can find the case cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Api.Files.Download;
using Core.Api.Tts;
using Core.ArtificialIntelligence;
using Core.Blackout;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Communication.Report;
using Core.Debriefing;
using Core.Diagnostic.Data;
using Core.Miscellaneous;
using Core.Olympiad;
using Core.PF;
using Core.PF.TitleData;
using Core.Prefetch;
using Core.Selector;
using Core.SpeechKit;
using Core.SpeechRecognition;
using Core.Signals;
using Core.Statistics;
using Core.UI;
using Core.UI.MessageHint;
using Cysharp.Threading.Tasks;
using Core.ScenarioSelector;
using UnityEngine;
using Zenject;
using Language = Core.Common.Language;

namespace Core.Communication
{
    /// <summary>
    /// Implements the scenario-controller, olympiad and prefetch contracts, and registers itself
    /// with the selector and prefetcher on Awake so they can route cases and prefetch requests to
    /// it.
    /// </summary>
    public class CommunicationController : ScenarioControllerBase, IOlympiadScenarioController, IPrefetchableCaseController
    {
        /// <summary>
        /// Handed to the modules payload during launch; its finish and home buttons are wired in
        /// Awake.
        /// </summary>
        [SerializeField] private CommunicationView view;
        /// <summary>
        /// Assigned to the patient model's Animator by LoadAnimator on every launch.
        /// </summary>
        [SerializeField] private RuntimeAnimatorController characterAnimatorController;

        /// <summary>
        /// Both hint controllers are passed on to the modules payload.
        /// </summary>
        [SerializeField] private MessageHintController messageHintController;
        [SerializeField] private ScrollHintController scrollHintController;

        [Inject] private readonly IBlackout _blackout;
        [Inject] private readonly IScenarioSelectorController _scenarioSelectorController;
        [Inject] private readonly LargeLanguageModelProvider _largeLanguageModelProvider;
        [Inject] private readonly ISpeechRecognizerProvider _speechRecognizerProvider;
        [Inject] private readonly PlayfabService _playfab;
        [Inject] private readonly PlayfabTitleData _titleData;
        [Inject] private readonly Language _language;
        [Inject] private readonly DbRef _dbRef;
        [Inject] private readonly Speaker _speaker;
        [Inject] private readonly DebriefingController _debriefingController;

        /// <summary>
        /// These two providers carry the per-launch state: LaunchInternal sets them, and the finish
        /// paths unwrap the data and clear the modules.
        /// </summary>
        [Inject] private readonly CommunicationRuntimeDataProvider _dataProvider;
        [Inject] private readonly CommunicationModulesProvider _modulesProvider;
        [Inject] private readonly CommunicationReportGenerator.Factory _reportGeneratorFactory;
        [Inject] private readonly CasePrefetcher _casePrefetcher;
        [Inject] private readonly ISingleTextFileLoader _singleTextFileLoader;

        /// <summary>
        /// Set from the launch arguments. It selects the finish path, disables the home button,
        /// skips the language-model check and picks the menu module opened afterwards.
        /// </summary>
        public bool IsCurrentScenarioWasLaunchedInOlympiadMode { get; private set; }
        /// <summary>
        /// Becomes true only after every launch step succeeds, and is cleared at the start of
        /// either finish path before the report is built.
        /// </summary>
        public bool IsLaunched { get; private set; }

        /// <summary>
        /// Raised after the view is configured but before the blackout is hidden, so subscribers
        /// run while the scene is still covered.
        /// </summary>
        public event Action<ScenarioSelectorData> MidLaunch;
        /// <summary>
        /// When set, CloseAction hands the close request to this delegate instead of showing a
        /// confirmation warning.
        /// </summary>
        public Action<bool> CustomClose;

        public override bool IsRunning() => IsLaunched;

        /// <summary>
        /// Awake registers the controller and wires the two navigation buttons: finish closes with
        /// debriefing, home closes without.
        /// </summary>
        private void Awake()
        {
            _casePrefetcher.AddController(this);

            _scenarioSelectorController.AddScenarioController(this);

            view.finishButton.AddListener(() => CloseAction(true));
            view.homeButton.AddListener(() => CloseAction(false));
        }

        /// <summary>
        /// IsLoading is reset in a finally block, so it clears whether LaunchInternal returns a
        /// failure status or throws.
        /// </summary>
        public override async UniTask<ICaseLoadStatus> Launch(ScenarioSelectorData selectorData,
            CaseMode launchingMode, ArrayList args = null)
        {
            IsLoading = true;
            try
            {
                return await LaunchInternal(selectorData, launchingMode, args);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async UniTask<ICaseLoadStatus> LaunchInternal(ScenarioSelectorData selectorData,
            CaseMode launchingMode, ArrayList args)
        {
            Debug.Log(
                $"[Launcher] Started Communication scenario -> ID: {selectorData.id} Name: {selectorData.name}.");
            SessionData.Set(SessionData.Key.CurrentScriptInfo,
                $"COMMUNICATION - ID: {selectorData.id} | Name: {selectorData.name} | Mode: {launchingMode}");

            // A case without a check table fails before any scene or data is loaded.
            if (selectorData.CheckTableId.IsNone())
                return new FailedLoadStatus(debugMessage: "CheckTable is not defined",
                    errorType: FailedLoadStatus.ErrorType.InvalidCaseData);

            // Null args mean a normal launch. Otherwise, the olympiad flag is set when any element
            // equals the string "olympiad".
            IsCurrentScenarioWasLaunchedInOlympiadMode = args?.Contains("olympiad") ?? false;

            // One token source serves every cancellable await below, and the loading cancel button
            // triggers it. Only the steps inside the later try block have their cancellation
            // turned into an OperationCanceled status.
            var cancellationSource = new CancellationTokenSource();
            loading.SetCancelButton(cancellationSource.Cancel);

            // The result is not checked here; it is handed to view.ScenarioLaunching, so a missing
            // language pack or model lets the launch continue.
            var languagePackResult = await ProcessLanguagePackage(launchingMode, cancellationSource.Token);

            loading.SetTitle(TextData.Get(357));

            // A failure status is returned as is; any other result is cast to
            // SuccessModelLoadStatus to reach the loaded patient model.
            var sceneLoadingResult = await LoadSceneAndModel(selectorData.GetLocationKey(), selectorData.GetModelKey());
            if (sceneLoadingResult is FailedLoadStatus failedSceneLoadStatus)
                return failedSceneLoadStatus;

            var modelLoadStatus = (SuccessModelLoadStatus)sceneLoadingResult;
            var patientModel = modelLoadStatus.Model;

            try
            {
                ShowLoadingLogSignal.Send("Loading configuration");
                LoadAnimator(patientModel);
                // The runtime data path comes from the current books path map in title data;
                // LoadRuntimeData needs its "DiagnosticRuntime" entry.
                var runtimeDataRawLoadResult = await LoadRuntimeData(_titleData.S3Config.BooksConfig.GetBooksCurrentPath(), selectorData.id,
                    cancellationSource.Token);
                if (runtimeDataRawLoadResult.IsErr(out var e, out var rawData))
                    return new FailedLoadStatus(debugMessage: $"Failed to load raw runtime data: {e}",
                        errorType: FailedLoadStatus.ErrorType.RuntimeDataLoadingError);

                // Converts the raw download into runtime data for the selector's patient, failing
                // the launch as invalid case data if conversion fails.
                if (ScenarioRuntimeData
                        .FromRaw(rawData, selectorData.PatientId.Unwrap(), _dbRef)
                        .IsErr(out var e2, out var runtimeData))
                    return new FailedLoadStatus(debugMessage: $"Failed to create ScenarioRuntimeData from raw: {e2}",
                        errorType: FailedLoadStatus.ErrorType.InvalidCaseData);

                // The patient voice gender is set here, before PreDownloadSpeech reads it back
                // from the speaker to build patient speech requests.
                _speaker.SetCharacterTypeGender(CharacterType.Patient, (CharacterGender)runtimeData.Patient.AgePeriod!.Gender!.Value);

                // The patient object must be present or the launch fails. The assistant lookup is
                // not checked, so it may pass null into the modules payload.
                var patientGO = GameObject.Find("VA304");
                if (patientGO == null)
                    return new FailedLoadStatus(debugMessage: "Patient model not found",
                        errorType: FailedLoadStatus.ErrorType.MissingDependency);

                var assistantGO = GameObject.Find("VA309");

                // Unwrap is reached only because the IsNone check above already returned for a
                // missing check table.
                var checktableId = selectorData.CheckTableId.Unwrap();
                _dataProvider.Set(new CommunicationRuntimeData.Payload(selectorData, launchingMode, runtimeData,
                    checktableId));

                // Builds the module set from this payload, and the modules are read back straight
                // away; later steps use their patient controller and announcer.
                _modulesProvider.Set(new CommunicationModules.Payload(
                    this,
                    view,
                    messageHintController,
                    scrollHintController,
                    patientModel, patientGO, assistantGO
                ));
                var communicationModules = _modulesProvider.CommunicationModules.Unwrap();

                // Offline environments skip speech pre-download entirely. Online, a failed or
                // user-declined download ends the launch with that status.
                if (!_scenarioSelectorController.EnvironmentFilter.IsOffline)
                {
                    var d = communicationModules.Data;
                    var speechLoadingResult = await PreDownloadSpeech(d.ScenarioSelectorData, d.ScenarioRuntimeData,
                        d.CheckTableTracker.CheckTable, false, cancellationSource.Token);
                    if (speechLoadingResult is FailedLoadStatus failedMediaLoadStatus)
                        return failedMediaLoadStatus;
                }

                // A case without a stored patient state falls back to state 1. Otherwise, the
                // stored id is used.
                int patientStateId;
                if (!runtimeData.PatientStateId.IsSome(out var realPatientStateId))
                {
                    Debug.Log($"===> <color=red>Error: Patient default pose is empty! Use default pose -> 1...</color>");
                    patientStateId = 1;
                }
                else
                {
                    Debug.Log($"===> <color=green>Finded patient default pose -> {realPatientStateId}</color>");
                    patientStateId = realPatientStateId;
                }

                // Applies the starting pose silently: the doctor does not speak, the blackout is
                // skipped and nothing is registered.
                await communicationModules.PatientController.LaunchPatientStateById(patientStateId,
                    doctorSpeak: false,
                    skipBlackout: true,
                    withRegister: false,
                    token: cancellationSource.Token);
                // The one-second wait uses the same token, so cancelling here still ends in the
                // OperationCanceled status.
                await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: cancellationSource.Token);

                communicationModules.PatientController.RebakeBodyCollider();

                // The briefing announcement is started without awaiting it, so the launch goes on
                // while it plays.
                communicationModules.Announcer.AnnounceBriefing(selectorData.Briefing).Forget();

                view.ScenarioLaunching(languagePackResult, IsCurrentScenarioWasLaunchedInOlympiadMode);
                view.homeButton.SetDisabled(IsCurrentScenarioWasLaunchedInOlympiadMode);

                MidLaunch?.Invoke(selectorData);

                // The blackout hide is fired only after the view and MidLaunch subscribers are
                // ready.
                var blackoutSignals = await _blackout.ShowAndGetHideTask();
                blackoutSignals.FireOperation();

                // Start time is stamped after the scene becomes visible; both finish paths pass it
                // into the report payload.
                _dataProvider.Data.Unwrap().SetStartTime();

                // A missing time limit becomes 0, and the timer's callback does nothing.
                StartTimer(selectorData.TimeLimit.OrElse(0), launchingMode, _ => { });

                IsLaunched = true;
                ToggleCursorSignal.Send(true);

                // Marks the case cached for the current language with true, where FetchAsync
                // records false.
                CaseCache.AddCachedScenario(selectorData.id, _language.CurrentLanguage, true);

                return new SuccessCaseLoadStatus();
            }
            catch (OperationCanceledException)
            {
                return new FailedLoadStatus(debugMessage: "", errorType: FailedLoadStatus.ErrorType.OperationCanceled);
            }
        }

        /// <summary>
        /// Sends the finished signal first, then runs the olympiad or default path. Any exception
        /// from either path resets the blackout, hides loading, shows a warning and opens the main
        /// menu. IsLoading is cleared after either outcome.
        /// </summary>
        public override async UniTask Finish(bool isWithDebriefing, string critical = null,
            CancellationToken token = default)
        {
            IsLoading = true;
            CaseControllerFinishedSignal.Send();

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
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(CommunicationController)}] Failed to finish scenario: {e}");
                _blackout.Reset();
                loading.Hide();
                ShowWarningSignal.Send(new Warning1Config(TextData.Get(432)));
                OpenMainMenu();
            }

            IsLoading = false;
        }

        /// <summary>
        /// Clears IsLaunched, then always builds the primary report. It passes no algorithm flag
        /// and uses the user name resolved through the olympiad sync service.
        /// </summary>
        private async UniTask FinishOlympiad()
        {
            loading.Show(TextData.Get(210));
            var runtimeData = _dataProvider.Data.Unwrap();
            IsLaunched = false;

            var reportGenerator = _reportGeneratorFactory.Create();
            var userName = OlympiadDataSyncService.GetUserName(_playfab.AuthData?.UserName);
            var payload = new ReportGenerationPayload(runtimeData.StartTime, runtimeData.CaseMode, runtimeData.ScenarioSelectorData,
                false, userName, runtimeData.ScenarioRuntimeData);
            var (score, errorMessage) = await reportGenerator.Primary(IsCurrentScenarioWasLaunchedInOlympiadMode, payload);

            UpdateStatisticsSignal.Send();

            // The olympiad report signal goes out only when the score is non-zero and an error
            // message came back.
            if (score != 0 && errorMessage is not null)
                OlympiadReportGenerateSignal.Send(payload.SelectorData.id, score, errorMessage);

            // Modules are cleared before the view finishes and the start scene reloads, so nothing
            // from this launch survives into the menu.
            _modulesProvider.Clear();
            view.ScenarioFinishing();

            await _sceneLoader.InitStartScene();
            // The zero-argument blackout is awaited first; loading is hidden before the hide is
            // fired.
            var signals = await _blackout.ShowAndGetHideTask(0, 0);

            loading.Hide();
            signals.FireOperation();

            OpenMainMenu();

            StartClockSignal.Send();
        }

        /// <summary>
        /// Builds a report only when debriefing is requested, then returns to the start scene and
        /// shows either the debriefing popup or a menu module. It ends with a course message based
        /// on the score.
        /// </summary>
        private async UniTask FinishDefault(bool isWithDebriefing)
        {
            loading.Show(TextData.Get(210));
            var data = _dataProvider.Data.Unwrap();

            // Prof mode is computed before any teardown: it needs the PROF_MODE preference key and
            // exam mode together.
            var profMode = PlayerPrefs.HasKey("PROF_MODE") && data.CaseMode == CaseMode.Exam;
            IsLaunched = false;

            int score = 0;
            
            if (isWithDebriefing)
            {
                // For example, learning mode with the session flag unset uses the algorithm
                // report, while exam mode, or learning with the flag set, uses the primary report.
                var useAlgo = data.CaseMode == CaseMode.Learning &&
                              !SessionData.Get(SessionData.Key.IsWitAI, false);

                var reportGenerator = _reportGeneratorFactory.Create();
                var userName = _playfab.AuthData?.UserName;
                var payload = new ReportGenerationPayload(data.StartTime, data.CaseMode, data.ScenarioSelectorData, 
                    useAlgo, userName, data.ScenarioRuntimeData);

                if (useAlgo)
                {
                    score = await reportGenerator.Algo(payload);

                    UpdateStatisticsSignal.Send();
                    _debriefingController.InitAlgo();
                }
                else
                {
                    // This path only runs for non-olympiad launches, so the flag passed here is
                    // false.
                    var (scoreReport, _) = await reportGenerator.Primary(IsCurrentScenarioWasLaunchedInOlympiadMode, payload);
                    score = scoreReport;
                    UpdateStatisticsSignal.Send();
                    _debriefingController.Init(data.CaseMode, Opt<string>.None(), true);
                }
            }

            _modulesProvider.Clear();
            view.ScenarioFinishing();

            await _sceneLoader.InitStartScene();
            var signals = await _blackout.ShowAndGetHideTask(0, 0);

            loading.Hide();
            signals.FireOperation();

            // In prof mode, the menu waits until ExaminatorAwaiter reports confirmation.
            if (profMode)
            {
                Debug.Log($"[REPORT] Prof mode activated. Awaiting ProfPinModal window...");
                await ExaminatorAwaiter.WaitConfirmation();
                Debug.Log($"[REPORT] Prof mode closed. Continue scenario finish...");
            }

            MainMenuToggleVisibilitySignal.Send(false);

            // The debriefing popup opens only when one was requested and the debriefing controller
            // reports it initialised. Otherwise, the regular menu module opens.
            if (isWithDebriefing && _debriefingController.isInit)
            {
                MainMenuShowPopupSignal.Send(MainMenuPopupId.DebriefingExam);
            }
            else
            {
                OpenMainMenu();
            }

            StartClockSignal.Send();

            Debug.Log($"[REPORT] Scenario succesfully finished.");

            // When no debriefing was requested, the score stays 0.
            ShowMessageAboutCourse(score, data.CaseMode);
        }

        /// <summary>
        /// Does nothing unless a course tuple is stored in session data. In learning mode, any
        /// score of 1 or more shows text 588 with "@" replaced by the upper-cased text at
        /// thresholdScoreKey + 207 and "#" by the threshold truncated to int (70.9 becomes "70"); a
        /// lower score shows text 591. In other modes, a warning appears only when the score is
        /// below the threshold: with a threshold of 70, a score of 60 warns and 80 does not.
        /// </summary>
        private static void ShowMessageAboutCourse(double scenarioScore, CaseMode caseMode)
        {
            if (!SessionData.Get(SessionData.Key.CaseSelectedCourse, Opt<(int thresholdScoreKey, double thresholdScore)>.None()).IsSome(out var selectedCourse))
                return;

            var (thresholdScoreKey, thresholdScore) = selectedCourse;

            if (caseMode == CaseMode.Learning)
            {
                if (scenarioScore >= 1)
                {
                    var thresholdScoreValue = TextData.Get(thresholdScoreKey + 207).ToUpper();
                    var scenarioScoreValue = ((int)thresholdScore).ToString();
                    var message = TextData.Get(588).Replace("@", thresholdScoreValue).Replace("#", scenarioScoreValue);
                    ShowWarningSignal.Send(new Warning1Config(message));
                }
                else
                {
                    ShowWarningSignal.Send(new Warning1Config(TextData.Get(591)));
                }
                return;
            }

            if (!(scenarioScore < thresholdScore)) return;
            var warningScale = TextData.Get(thresholdScoreKey + 207).ToUpper();
            var warningMessage = TextData.Get(589).Replace("@", warningScale);
            ShowWarningSignal.Send(new Warning1Config(warningMessage));
        }

        /// <summary>
        /// Olympiad launches return to the playlist when launched as next, else the selector. Other
        /// launches return to the case course when a course is selected, else the selector.
        /// </summary>
        private void OpenMainMenu()
        {
            var moduleId = MainMenuModuleId.Selector;
            if (IsCurrentScenarioWasLaunchedInOlympiadMode)
            {
                if (SessionData.Get(SessionData.Key.OlympiadScenarioLaunchedAsNext, false))
                    moduleId = MainMenuModuleId.Playlist;
            }
            else
            {
                if (SessionData.Get(SessionData.Key.CaseSelectedCourse, Opt<(int thresholdScoreKey, double thresholdScore)>.None()).IsSome())
                    moduleId = MainMenuModuleId.CaseCourse;
            }

            MainMenuShowModuleSignal.Send(moduleId);
        }

        /// <summary>
        /// The only supported type is "9"; Matches compares the case's ScenarioType text against
        /// this list.
        /// </summary>
        public override IEnumerable<string> GetSupportedScenarioTypes()
        {
            return new[] { "9" };
        }

        /// <summary>
        /// Errors are returned as strings converted to Res. Learning mode returns an error at once
        /// without downloading. Non-olympiad launches also need a language model. Olympiad launches
        /// skip that check and go straight to the pack download.
        /// </summary>
        private async UniTask<Res> ProcessLanguagePackage(CaseMode mode, CancellationToken cancellationToken)
        {
            if (mode == CaseMode.Learning)
                return "[CommunicationController] ProcessLanguagePackage: AI chat is not available in learning mode";

            if (!IsCurrentScenarioWasLaunchedInOlympiadMode &&
                _largeLanguageModelProvider.GetModel().IsErr(out var e))
                return $"[{nameof(CommunicationController)}] ProcessLanguagePackage: LLM not available: {e}";

            var result = false;

            // Each failed download shows a two-button warning. The first button retries the loop,
            // and the second stops with a failed result.
            while (true)
            {
                var downloadResult = await _speechRecognizerProvider.CheckAndDownloadLanguagePackage(loading,
                    _playfab.GetApiAccess(), _language,
                    cancellationToken);

                if (downloadResult.IsErr(out var error))
                {
                    // The box stays null until a button is pressed, so the wait below blocks until
                    // then and can be cancelled by the launch token.
                    Box<bool> answer = null;
                    ShowWarningSignal.Send(new Warning2Config(
                        TextData.Get(626).Replace("#", error.Message),
                        () => answer = new Box<bool>(true),
                        () => answer = new Box<bool>(false)));

                    await UniTask.WaitWhile(() => answer == null, cancellationToken: cancellationToken);

                    if (answer.value)
                        continue;

                    break;
                }

                result = true;

                break;
            }

            return result
                ? Res.Ok()
                : "[CommunicationController] ProcessLanguagePackage: Failed to download language pack";
        }

        /// <summary>
        /// The model must carry an Animator; root motion is applied, and transform updates are
        /// culled when off screen.
        /// </summary>
        private void LoadAnimator(GameObject model)
        {
            var animator = model.GetComponent<Animator>();
            animator.applyRootMotion = true;
            animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            animator.runtimeAnimatorController = characterAnimatorController;
        }

        /// <summary>
        /// Fails with an error when the path map has no "DiagnosticRuntime" entry. Otherwise, it
        /// pads the scenario id to twelve digits with leading zeros ("123" becomes "000000000123")
        /// and loads runtime/000000000123.json through the text file loader.
        /// </summary>
        private async UniTask<Res<ScenarioRuntimeDataRaw>> LoadRuntimeData(
            Dictionary<string, string> bookPaths, string scenarioId,
            CancellationToken token)
        {
            if (!bookPaths.TryGetValue("DiagnosticRuntime", out var runtimePath))
                return new Exception($"'DiagnosticRuntime' key not found on remote path config.");

            var id = scenarioId.PadLeft(12, '0');
            var downloadConfig = JsonFileUpdateConfig.ForDb($"{runtimePath}/{id}.json");
            return await _singleTextFileLoader.LoadObject<ScenarioRuntimeDataRaw>(downloadConfig, token);
        }

        /// <summary>
        /// Collects every line the case can speak and preloads them all in one call. The lines come
        /// in this order: briefing, a fixed line, action names as the assistant, action speech as
        /// the doctor, action answers as the patient, then question trees under four check-up keys.
        /// The background flag drops progress callbacks and returns failures directly; in the
        /// foreground, the user chooses what happens next.
        /// </summary>
        private async UniTask<IMediaLoadStatus> PreDownloadSpeech(
            ScenarioSelectorData selectorData,
            ScenarioRuntimeData runtimeData,
            CheckTable checkTable,
            bool background,
            CancellationToken token)
        {
            try
            {
                var language = _language.CurrentLanguage;
                var speechRequests = new List<SpeechLoadRequest>();

                // Genders are read back from the speaker; in the launch path, the patient gender
                // was set just before this call.
                var assistantGender = _speaker.GetCharacterTypeGender(CharacterType.Assistant);
                if (selectorData.Briefing.IsSome(out var briefingText))
                {
                    speechRequests.Add(Speaker.SpeechLoadRequestFromCharacter(briefingText,
                        language,
                        CharacterType.Assistant,
                        assistantGender));
                }

                speechRequests.Add(Speaker.SpeechLoadRequestFromCharacter(TextData.Get(664),
                    language,
                    CharacterType.Assistant,
                    assistantGender));

                speechRequests.AddRange(checkTable.Actions.Select(
                    a => Speaker.SpeechLoadRequestFromCharacter(name: a.Name,
                        language,
                        characterType: CharacterType.Assistant,
                        assistantGender)));

                var doctorGender = _speaker.GetCharacterTypeGender(CharacterType.Doctor);
                // Speech and answer texts are formatted with the user name and runtime data before
                // their requests are built; actions without speech or answer are skipped.
                speechRequests.AddRange(checkTable.Actions
                    .Where(a => a.Speech.IsSome())
                    .Select(a =>
                        Speaker.SpeechLoadRequestFromCharacter(
                            name: CommunicationRuntimeData.FormatCaseVariables(a.Speech.Unwrap(),
                                _playfab.AuthData?.UserName,
                                _dbRef,
                                runtimeData),
                            language,
                            characterType: CharacterType.Doctor,
                            doctorGender)));

                var patientGender = _speaker.GetCharacterTypeGender(CharacterType.Patient);
                speechRequests.AddRange(checkTable.Actions
                    .Where(a => a.Answer.IsSome())
                    .Select(a =>
                        Speaker.SpeechLoadRequestFromCharacter(
                            name: CommunicationRuntimeData.FormatCaseVariables(a.Answer.Unwrap(),
                                _playfab.AuthData?.UserName,
                                _dbRef,
                                runtimeData),
                            language,
                            CharacterType.Patient,
                            patientGender)));

                // For check-ups "945" and "946", each child is a doctor question, and only its
                // first child is used as the patient's answer.
                if (runtimeData.CheckUpsById.TryGetValue("945", out var q1))
                    foreach (var q in q1.Children)
                    {
                        if (q.Details.IsSome(out var d))
                            speechRequests.Add(Speaker.SpeechLoadRequestFromCharacter(d, language, CharacterType.Doctor,
                                doctorGender));
                        var a = q.Children.FirstOrDefault();
                        if (a is not null && a.Details.IsSome(out d))
                            speechRequests.Add(Speaker.SpeechLoadRequestFromCharacter(d, language, CharacterType.Patient,
                                patientGender));
                    }

                if (runtimeData.CheckUpsById.TryGetValue("946", out var q2))
                    foreach (var q in q2.Children)
                    {
                        if (q.Details.IsSome(out var d))
                            speechRequests.Add(Speaker.SpeechLoadRequestFromCharacter(d, language, CharacterType.Doctor,
                                doctorGender));
                        var a = q.Children.FirstOrDefault();
                        if (a is not null && a.Details.IsSome(out d))
                            speechRequests.Add(Speaker.SpeechLoadRequestFromCharacter(d, language, CharacterType.Patient,
                                patientGender));
                    }


                // This tree is walked recursively by BuildQuestionsList.
                if (runtimeData.CheckUpsById.TryGetValue("2732", out var q3))
                {
                    speechRequests.AddRange(BuildQuestionsList(q3));
                }

                if (runtimeData.CheckUpsById.TryGetValue("11180", out var root))
                {
                    // Breadth-first walk in which each question yields a doctor line, each of its
                    // answers yields a patient line, and each answer's children are queued as
                    // further questions. A chain Q1 → A1 → Q2 → A2 yields Q1, A1, Q2, A2.
                    var questionQueue = new Queue<CheckUpRef>();
                    root.Children.ForEach(questionQueue.Enqueue);

                    while (questionQueue.Count > 0)
                    {
                        var q = questionQueue.Dequeue();
                        if (q.Details.IsSome(out var d))
                            speechRequests.Add(Speaker.SpeechLoadRequestFromCharacter(d, language, CharacterType.Doctor,
                                doctorGender));

                        foreach (var a in q.Children)
                        {
                            if (a.Details.IsSome(out d))
                                speechRequests.Add(Speaker.SpeechLoadRequestFromCharacter(d, language,
                                    CharacterType.Patient,
                                    patientGender));
                            a.Children.ForEach(questionQueue.Enqueue);
                        }
                    }
                }

                // Progress resets to zero before preloading; the foreground callback then reports
                // percentages.
                loading.SetProgress(string.Empty, 0);

                var preloadSpeech = await _speaker.PreloadSpeech(speechRequests, background ? null : (audioHash) =>
                    {
                        ShowLoadingLogSignal.Send($"Media \"{audioHash}\" loaded");
                    },
                    background ? null : (progressPercentage) =>
                    {
                        loading.SetProgress(string.Empty, progressPercentage);
                    }, token);

                if (!preloadSpeech.IsErr(out var e))
                    return new SuccessMediaLoadStatus();

                if (background)
                    return new FailedLoadStatus(e.Message, FailedLoadStatus.ErrorType.MediaLoadingError);

                Debug.LogError(
                    $"[{nameof(CommunicationController)}] PreloadSpeech failed, user will decide further action. Error: {e}");
                // Prompt codes map as follows: 1 fails the launch with a media error, 2 continues
                // as if loaded, and 3 cancels.
                var result = await ShowPromptWindow();

                switch (result)
                {
                    case 1:
                        return new FailedLoadStatus(string.Empty, FailedLoadStatus.ErrorType.MediaLoadingError);
                    case 2:
                        return new SuccessMediaLoadStatus();
                    case 3:
                        return new FailedLoadStatus(string.Empty, FailedLoadStatus.ErrorType.OperationCanceled);
                    default:
                        throw new Exception();
                }

                // Emits the question's doctor line, then patient lines for its answers, then
                // recurses into each answer's children as questions. A level-1 question takes its
                // answers from its grandchildren rather than its children.
                List<SpeechLoadRequest> BuildQuestionsList(CheckUpRef question)
                {
                    var list = new List<SpeechLoadRequest>();
                    if (question.Details.IsSome(out var d))
                        list.Add(Speaker.SpeechLoadRequestFromCharacter(d, language, CharacterType.Doctor, doctorGender));

                    var children = question.Level == 1
                        ? question.Children.SelectMany(c => c.Children).ToList()
                        : question.Children;

                    list.AddRange(children
                        .Where(a => a.Details.IsSome())
                        .Select(answer =>
                            Speaker.SpeechLoadRequestFromCharacter(answer.Details.Unwrap(), language,
                                CharacterType.Patient,
                                patientGender)));
                    list.AddRange(children
                        .SelectMany(a => a.Children)
                        .SelectMany(BuildQuestionsList));
                    return list;
                }
            }
            catch (Exception e)
            {
                return new FailedLoadStatus($"Failed to create Speach request\n{e.Message}",
                    FailedLoadStatus.ErrorType.MediaLoadingError);
            }
        }

        /// <summary>
        /// Zero means unanswered. Each of the three buttons stores its code 1 to 3, and the wait is
        /// not cancellable.
        /// </summary>
        private static async UniTask<int> ShowPromptWindow()
        {
            var resultCode = new Box<int>(0);

            ShowWarningSignal.Send(new Warning3Config(
                new WarningTextConfig(TextData.Get(423)),
                new WarningButtonConfig(TextData.Get(424), () => { resultCode.value = 1; }),
                new WarningButtonConfig(TextData.Get(425), () => { resultCode.value = 2; }),
                new WarningButtonConfig(TextData.Get(426), () => { resultCode.value = 3; })));

            await UniTask.WaitUntil(() => resultCode.value != 0);

            return resultCode.value;
        }

        /// <summary>
        /// OnClick close button from navigation
        /// </summary>
        /// <param name="withDebriefing">Scenario ending mode</param>
        public void CloseAction(bool withDebriefing)
        {
            // The menu is hidden first in every case, including when CustomClose takes over.
            MainMenuToggleVisibilitySignal.Send(false);

            if (CustomClose is not null)
            {
                CustomClose(withDebriefing);
                return;
            }

            // Each choice shows its own confirmation text; confirming starts Finish without
            // awaiting it.
            if (withDebriefing)
                ShowWarningSignal.Send(new Warning2Config(TextData.Get(227),
                    () => Finish(true).Forget()));
            else
                ShowWarningSignal.Send(new Warning2Config(TextData.Get(387),
                    () => Finish(false).Forget()));
        }

        #region Olympiad Interface

        public bool Matches(Case @case)
            => @case is ScenarioSelectorData data &&
               GetSupportedScenarioTypes().Contains(data.ScenarioType.ToString());

        /// <summary>
        /// Repeats the launch's loading steps without activating a scene: it prefetches scene and
        /// model, loads and converts runtime data, finds the check table and pre-downloads speech
        /// in background mode. Every failure is returned as an error message.
        /// </summary>
        public async UniTask<Res> FetchAsync(Case @case, CancellationToken cancellationToken)
        {
            if (!Matches(@case))
                return "Unsupported case";

            var selectorData = (ScenarioSelectorData)@case;

            var result = await PrefetchSceneAndModel(selectorData.GetLocationKey(), selectorData.GetModelKey(),
                cancellationToken);
            if (result.IsErr(out var exception))
                return exception;

            var loadRuntimeDataResult = await LoadRuntimeData(
                _titleData.S3Config.BooksConfig.GetBooksCurrentPath(), selectorData.id, cancellationToken);

            if (loadRuntimeDataResult.IsErr(out var e, out var raw))
                return e;

            if (ScenarioRuntimeData.FromRaw(raw, selectorData.PatientId.Unwrap(), _dbRef)
                .IsErr(out var e2, out var runtimeData))
                return e2;

            if (!selectorData.CheckTableId.IsSome(out var checkTableId))
                return $"check_table_id not specified for scenario with id {selectorData.id}";

            // The launch gets its check table through the modules. Here it is looked up directly
            // in the source loader, and a missing one fails the fetch.
            var checkTable = _dbRef.SourceLoader.CheckTables.FirstOrDefault(c => c.Id == checkTableId);
            if (checkTable == null)
                return $"checktable not found for scenario with id {selectorData.id}";

            var speechLoadingResult = await PreDownloadSpeech(selectorData, runtimeData, checkTable, true, cancellationToken);
            // In background mode, the failure's debug message is the preload error text, returned
            // here as the error.
            if (speechLoadingResult is FailedLoadStatus status)
                return status.debugMessage;

            CaseCache.AddCachedScenario(selectorData.id, _language.CurrentLanguage, false);

            return Res.Ok();
        }
        #endregion
    }
}
