/*
 * Connects the chat view to two LLM processors and passes their results on to the patient and
 * report executors. Awake builds a DialogProcessor and a ReportCheckTableProcessor and subscribes
 * to their events, so Init must run after Awake and before the user submits anything. A submitted
 * question locks the input and goes to the dialog processor. A normal answer is stored in
 * ChatHistory, forwarded to the report processor and spoken through OnPatientSpeech. A command
 * reply is run by the patient action executor, and a failure from either processor shows a
 * warning. Each of these paths ends by releasing the input lock, and Finish or OnDestroy drop the
 * executors.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Core.ArtificialIntelligence;
using Core.Blackout;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Signals;
using Core.UI.ChatAi;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;
using static Core.Books.TextData;
using Debug = UnityEngine.Debug;

namespace Core.Diagnostic.Data.AiChat
{
    public class AiChatPanel : MonoBehaviour
    {
        [SerializeField] private AiChatUiView view;

        // Inject the LLM instance instead of creating it
        [Inject] private readonly DbRef _dbRef;
        [Inject] private readonly LargeLanguageModelProvider _llmProvider;
        [Inject] private readonly Core.SpeechKit.Speaker _speaker;
        [Inject] private readonly IBlackout _blackout;

        private DialogProcessor _dialogProcessor;
        private ReportCheckTableProcessor _reportCheckTableProcessor;
        private IReportCheckTableExecutor _reportCheckTableExecutor;
        private IPatientActionExecutor _patientActionExecutor;

        // Dialog state
        public readonly List<(string question, string answer)> ChatHistory = new List<(string question, string answer)>();

        // Prompt state
        private CancellationTokenSource _promptCts;
        public event Action<BlackoutSignals> OnCommandExecuted;
        public event Action OnRequestToDisable;
        public event Func<LlmTtsDialog, UniTask> OnPatientSpeech;

        /// <summary>
        /// This is true only while the view is visible, so a focused but hidden input field does
        /// not count.
        /// </summary>
        public bool IsInputFocused => view.IsVisible && view.IsInputFocused;

        public void SetVisible(bool visible)
        {
            view.SetVisible(visible);
        }

        private void Awake()
        {
            // Initialize dialog handlers using injected LLM
            _dialogProcessor = new DialogProcessor(_llmProvider, _dbRef);
            _dialogProcessor.OnDialogSuccess += OnDialogSuccess;
            _dialogProcessor.OnCommand += OnCommand;
            _dialogProcessor.OnFailure += OnLlmFailure;

            _reportCheckTableProcessor = new ReportCheckTableProcessor(_llmProvider, _dbRef);
            _reportCheckTableProcessor.OnSuccess += OnReportCheckTableProcessorSuccess;
            _reportCheckTableProcessor.OnFailure += OnLlmFailure;

            view.OnSubmit += OnSubmit;
            // Keyboard control of the orbit camera is turned off while the input field is selected
            // and turned back on when it is deselected; Finish also turns it back on in case the
            // panel closes while focused.
            view.AddInputSelectDeselectListeners(
                onSelect: () => { Supyrb.Signals.Get<ToggleKeyboardControlForOrbitCamera>().Dispatch(false); },
                onDeselect: () => { Supyrb.Signals.Get<ToggleKeyboardControlForOrbitCamera>().Dispatch(true); });
        }

        /// <summary>
        /// The null-conditional call means report results that arrive after Finish has cleared the
        /// executor are dropped.
        /// </summary>
        private void OnReportCheckTableProcessorSuccess(int category, string data)
        {
            _reportCheckTableExecutor?.OnReportCheckTableProcessorSuccess(category, data);
        }

        private void OnDialogSuccess(LlmTtsDialog dialog)
        {
            // The question and answer are recorded before the report processor and the speech
            // start; both of those are fire-and-forget and run at the same time.
            ChatHistory.Add((dialog.Question, dialog.Answer));
            view.ClearInputField();
            _reportCheckTableProcessor.Send(dialog.Question, dialog.Answer).Forget();
            PlayPatientSpeech(dialog).Forget();
        }

        private void OnCommand(string command)
        {
            view.ClearInputField();
            Debug.Log("[AiChatPanel] OnCommand: " + command);
            OnCommandAsync(command).Forget();
        }

        private async UniTaskVoid OnCommandAsync(string command)
        {
            // Before Init or after Finish there is no executor, so the method returns before any
            // of the unlock calls below.
            if (_patientActionExecutor == null)
                return;

            var (blackoutSignals, cancelInput) = await _patientActionExecutor.ExecuteCommandAsync(command);
            // If anything subscribes to OnCommandExecuted, it receives the signals and decides
            // when to fire them; otherwise they are fired here, and a null result is skipped.
            if (OnCommandExecuted != null)
                OnCommandExecuted.Invoke(blackoutSignals);
            else
                blackoutSignals?.FireOperation();

            // The executor's cancelInput flag picks which of the two view unlock methods releases
            // the lock that OnSubmit set.
            if (cancelInput)
                view.UnlockInputCancelLock();
            else
                view.UnlockInputContinueLock();
        }

        private async UniTask PlayPatientSpeech(LlmTtsDialog dialog)
        {
            // The input stays locked until the awaited speech task finishes; with several handlers
            // attached, a Func delegate returns only the last handler's task.
            await OnPatientSpeech.Invoke(dialog);
            view.UnlockInputContinueLock();
        }

        /// <summary>
        /// Both processors share this handler: it reports the exception through a signal, releases
        /// the input with the cancel unlock, shows a warning with localized text 323 and logs the
        /// error.
        /// </summary>
        private void OnLlmFailure(Exception e)
        {
            Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(AiChatPanel), e);
            view.UnlockInputCancelLock();
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(Get(323)));
            Debug.LogError($"OnLlmFailure: {e}");
        }

        private async UniTask OnLlmServiceFailurePromptUser(CancellationToken cancellationToken)
        {
            // The answer stays null until one of the two warning buttons runs its callback, and
            // WaitWhile polls for that every frame.
            Box<bool> userAnswer = null;
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(Get(691),
                () => { userAnswer = new Box<bool>(true); },
                () => { userAnswer = new Box<bool>(false); }));

            // If the token is cancelled before the user answers, WaitWhile throws
            // OperationCanceledException and OnRequestToDisable is not raised.
            await UniTask.WaitWhile(() => userAnswer == null, cancellationToken: cancellationToken);
            if (!userAnswer.value)
                return;

            OnRequestToDisable?.Invoke();
        }

        /// <summary>
        /// Clears the history and stores the executors, then initializes the report processor
        /// before the dialog processor. It returns the first error it meets, and view.Init runs
        /// only when both processors succeed.
        /// </summary>
        public Res Init(IReportCheckTableExecutor reportCheckTableExecutor, IPatientActionExecutor patientActionExecutor,
            Core.Books.V2.Source.CheckTable checkTable, ScenarioRuntimeData runtimeData, VoiceConfig patientVoiceConfig,
            bool olympiadMode)
        {
            ChatHistory.Clear();
            _patientActionExecutor = patientActionExecutor;
            // The direct-talk event of the patient executor feeds straight into the report
            // processor.
            _patientActionExecutor.OnDirectTalkDataProcess += _reportCheckTableProcessor.DirectTalkDataProcess;
            _reportCheckTableExecutor = reportCheckTableExecutor;

            if (_reportCheckTableProcessor.Init(checkTable, runtimeData, olympiadMode).IsErr(out var reportError))
                return reportError;

            if (_dialogProcessor.Init(checkTable, runtimeData, patientVoiceConfig, olympiadMode).IsErr(out var dialogError))
                return dialogError;

            view.Init(false);
            return Res.Ok();
        }

        private void OnSubmit(string validInput)
        {
            // The lock set here is released by one of three paths: the dialog success path through
            // PlayPatientSpeech, the command path, or OnLlmFailure.
            view.LockInput();
            _dialogProcessor.Send(validInput).Forget();
        }

        /// <summary>
        /// Clears both executors so late callbacks such as OnCommandAsync and
        /// OnReportCheckTableProcessorSuccess do nothing, and restores keyboard control of the
        /// orbit camera.
        /// </summary>
        public void Finish()
        {
            view.Finish();
            _reportCheckTableExecutor?.Finish();
            _reportCheckTableExecutor = null;
            _patientActionExecutor = null;
            Supyrb.Signals.Get<ToggleKeyboardControlForOrbitCamera>().Dispatch(true);
        }

        private void OnDestroy()
        {
            _promptCts?.Cancel();
            _reportCheckTableExecutor?.Finish();
            _reportCheckTableExecutor = null;
            _patientActionExecutor = null;

            // These unsubscriptions mirror the subscriptions made in Awake.
            _dialogProcessor.OnDialogSuccess -= OnDialogSuccess;
            _dialogProcessor.OnCommand -= OnCommand;
            _dialogProcessor.OnFailure -= OnLlmFailure;

            _reportCheckTableProcessor.OnSuccess -= OnReportCheckTableProcessorSuccess;
            _reportCheckTableProcessor.OnFailure -= OnLlmFailure;

            view.OnSubmit -= OnSubmit;
        }
    }
}
