/*
 * Runs an AI chat panel over a report, with a 3D assistant avatar that speaks the model's answers.
 * Awake builds a debriefing processor and a report scroller on the injected language model
 * provider, and hooks them and the view to handlers here. Init must be awaited before use. It
 * picks and activates an avatar and renders it through a spawned camera into a texture on the
 * avatar panel. It then sets up both helpers and speaks a greeting. Each submitted message locks
 * input and goes to the processor. On success, the exchange goes to the scroller, whose numeric
 * reply raises OnScrollRequest, and the answer is spoken before input unlocks. Finish tears down
 * the camera and its texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.ArtificialIntelligence;
using Core.Books;
using Core.Common;
using Core.ReportViewer.AiDebriefing;
using Core.Signals;
using Core.SpeechKit;
using Core.UI.ChatAi;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using Zenject;
using Object = UnityEngine.Object;

namespace Core.ReportViewer
{
    public class ReportAiChatController : MonoBehaviour
    {
        [SerializeField]
        private AiChatUiView view;
        [SerializeField]
        private AiChatUiDebriefingAvatarAndHistoryView avatarAndHistoryView;
        
        [Inject]
        private Speaker _speaker;
        [Inject]
        private LargeLanguageModelProvider _largeLanguageModelProvider;
        [Inject]
        private Language _language;
        
        private Camera _assistantCamera;
        private AiDebriefingProcessor _debriefingProcessor;
        private AiDebriefingReportScroller _debriefingReportScroller;
        private DebriefingAssistant _debriefingAssistant;
        
        private CancellationTokenSource _promptCts;

        public event Action<int> OnScrollRequest;
        
        /// <summary>
        /// Hiding also stops any speech, so audio does not go on behind a hidden panel.
        /// </summary>
        public void SetVisible(bool visible)
        {
            view.SetVisible(visible);
            avatarAndHistoryView.SetVisible(visible);
            if (!visible)
            {
                _speaker.StopSpeaking();
            }
        }
        
        /// <summary>
        /// Both helpers are built with _largeLanguageModelProvider, so it must already be injected
        /// when Awake runs; every subscription made here is removed in OnDestroy.
        /// </summary>
        private void Awake()
        {
            _debriefingProcessor = new AiDebriefingProcessor(_largeLanguageModelProvider);
            _debriefingProcessor.OnSuccess += OnProcessorSuccess;
            _debriefingProcessor.OnFailure += OnProcessorFailure;
            _debriefingReportScroller = new AiDebriefingReportScroller(_largeLanguageModelProvider);
            _debriefingReportScroller.OnSuccess += OnScrollerSuccess;
            _debriefingReportScroller.OnFailure += OnScrollerFailure;
            view.OnSubmit += OnSubmit;
            view.OnTryInput += TryInputHandler;
        }

        /// <summary>
        /// Errors come back as a result value; on error the camera and render texture made during
        /// setup are destroyed so a failed Init leaves none behind.
        /// </summary>
        public async UniTask<Res> Init(string processorPrompt, string scrollPrompt, CancellationToken cancellationToken)
        {
            Res res = await InitInternal(processorPrompt, scrollPrompt, cancellationToken);
            if (res.IsErr(out var err))
            {
                if (_assistantCamera)
                {
                    Object.Destroy(_assistantCamera.targetTexture);
                    Object.Destroy(_assistantCamera.gameObject);
                }
                return err;
            }
            
            return Res.Ok();
        }

        private async UniTask<Res> InitInternal(string processorPrompt, string scrollPrompt, CancellationToken cancellationToken)
        {
            // The avatar is set up first because its gender picks the name appended to the prompt
            // and, through the speaker, the voice config read below.
            if ((await InitAssistantAndCamera()).IsErr(out var err, out var gender))
            {
                return err;
            }
            string assistantName = TextData.Get(gender == CharacterGender.Female ? TextData._61_Меня : TextData._60_Мена);
            processorPrompt += $"\n{TextData.Get(TextData._690_ТутименяназываютименаПроизносирезаказанноеимя)} {assistantName}\n";

            // The gender comes from the value InitAssistant stored with SetCharacterTypeGender,
            // combined with the current language.
            var ttsConfig = Speaker.GetVoiceConfigFromLanguage(CharacterType.Assistant, _speaker.GetCharacterTypeGender(CharacterType.Assistant), _language.CurrentLanguage);
            if (_debriefingProcessor.Init(processorPrompt, ttsConfig).IsErr(out err))
            {
                return err;
            }

            if (_debriefingReportScroller.Init(scrollPrompt).IsErr(out err))
            {
                return err;
            }
            
            view.Init(false);
            // The greeting's dialog is handled here directly: its answer is spoken, and no user
            // message is shown and no scroller request is made for it.
            if ((await _debriefingProcessor.SendNoCallback(TextData.Get(TextData._360_Автоприветствие), cancellationToken))
                .IsErr(out err, out var dialog))
            {
                return err;
            }
            // The clip is awaited before the panel appears; speech is not awaited, so Init returns
            // while the greeting plays.
            var clip = await dialog.GetAudioClip();
            SetVisible(true);
            SpeakModelAnswerAudioClip(dialog.Answer, clip).Forget();
            return Res.Ok();
        }

        private async UniTask<Res<CharacterGender>> InitAssistantAndCamera()
        {
            // A repeated Init replaces the earlier camera and its texture instead of stacking a
            // second one.
            if (_assistantCamera)
            {
                Object.Destroy(_assistantCamera.targetTexture);
                Object.Destroy(_assistantCamera.gameObject);
            }
            _assistantCamera = Object.Instantiate(avatarAndHistoryView.avatarCameraPrefab, transform);
            var avatarInitRes = await InitAssistant();
            if (avatarInitRes.IsErr(out var err, out var gender))
            {
                return err;
            }

            // The texture matches the avatar panel's pixel size, with 8-bit RGBA color and a
            // 32-bit depth with 8-bit stencil buffer. The same texture goes to the view and the
            // camera, so the panel shows what the camera renders.
            var avatarPanelSize = avatarAndHistoryView.GetAvatarPanelSize();
            var screenRect = new RenderTexture(avatarPanelSize.x, avatarPanelSize.y, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm, UnityEngine.Experimental.Rendering.GraphicsFormat.D32_SFloat_S8_UInt);
            avatarAndHistoryView.SetAvatarTexture(screenRect);
            _assistantCamera.targetTexture = screenRect;
            
            return gender;
        }
        
        private async UniTask<Res<CharacterGender>> InitAssistant()
        {
            // Inactive objects are included because the assistants may start disabled; the first
            // animator with each exact name is used.
            var animators = FindObjectsByType<Animator>(FindObjectsInactive.Include, sortMode: FindObjectsSortMode.None);
            var femaleAssistant = animators.FirstOrDefault(a => a.name == "DA1-F")?.gameObject;
            var maleAssistant = animators.FirstOrDefault(a => a.name == "DA2-M")?.gameObject;
            
            // With one assistant present, that one is used; with both, an already active one wins,
            // male checked first; with neither active, Random.Range(0, 2) returns 0 or 1, giving
            // each an even chance.
            if (!femaleAssistant && !maleAssistant)
            {
                return "Assistant not found";
            }
            
            if (!femaleAssistant && maleAssistant)
            {
                return await InitAssistant(maleAssistant);
            }
            
            if (!maleAssistant && femaleAssistant)
            { 
                return await InitAssistant(femaleAssistant);
            }
            
            if (maleAssistant.activeSelf)
            {
                return await InitAssistant(maleAssistant);
            }
            
            if (femaleAssistant.activeSelf)
            {
                return await InitAssistant(femaleAssistant);
            }

            var isMale = UnityEngine.Random.Range(0, 2) == 0;
            return await InitAssistant(isMale ? maleAssistant : femaleAssistant);
        }

        /// <summary>
        /// Any attempt to type interrupts the current speech.
        /// </summary>
        private void TryInputHandler()
        {
            _speaker.StopSpeaking();
        }
        
        /// <summary>
        /// Processor failures also release the input lock taken in OnSubmit so the user can try
        /// again; scroller failures leave input alone because the scroller runs in the background.
        /// </summary>
        private void OnProcessorFailure(Exception e)
        {
            view.UnlockInputCancelLock();
            OnScrollerFailure(e);
        }

        /// <summary>
        /// Reports through a network-exception signal, a warning popup and an error log.
        /// </summary>
        private static void OnScrollerFailure(Exception e)
        {
            Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(ReportAiChatController), e);
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(TextData._323_НеудаетсяСвязатьсяСихСервисом)));
            Debug.LogError($"[{nameof(ReportAiChatController)}] Ai failure: {e}");
        }

        /// <summary>
        /// A null box means no answer yet, so the wait ends only when one of the two buttons sets
        /// it; only a true answer dispatches the force-close signal, and cancelling the token ends
        /// the wait without dispatching.
        /// </summary>
        private static async UniTask OnLlmServiceFailurePromptUser(CancellationToken cancellationToken)
        {
            Box<bool> userAnswer = null;
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(TextData.Get(TextData._692_НужнопродолжитьЭтотдиалог), () => userAnswer = new Box<bool>(true), () => userAnswer = new Box<bool>(false)));
            await UniTask.WaitWhile(() => userAnswer == null, cancellationToken: cancellationToken);
            if (!userAnswer.value)
            {
                return;
            }
            Supyrb.Signals.Get<ForceCloseReportControllerSignal>().Dispatch();
        }

        /// <summary>
        /// Question "Why?" with answer "Because." is sent to the scroller as "- Why?\n- Because.";
        /// the scroller and speech are both fire-and-forget, so they run at the same time.
        /// </summary>
        private void OnProcessorSuccess(LlmTtsDialog dialog)
        {
            avatarAndHistoryView.ShowUserMessage(dialog.Question);
            view.ClearInputField();

            _debriefingReportScroller.Send($"- {dialog.Question}\n- {dialog.Answer}")
                .Forget();
            SpeakModelAnswer(dialog).Forget();
        }

        private void OnScrollerSuccess(string response)
        {
            if (!int.TryParse(response, out int index) )
            {
                Debug.LogError($"[{nameof(ReportAiChatController)}] Failed to parse response: {response}");
                return;
            }
            
            if (index == -1)
            {
                return;
            }
            
            OnScrollRequest?.Invoke(index);
        }

        /// <summary>
        /// Used when the clip is already loaded; input unlocks only after SpeakAudioClip completes.
        /// </summary>
        private async UniTask SpeakModelAnswerAudioClip(string answer, Opt<AudioClip> clip)
        {
            avatarAndHistoryView.AddBotMessage(answer);
            view.ShowSkip();
            await _speaker.SpeakAudioClip(answer, clip, _debriefingAssistant.GetAudioSource());
            view.UnlockInputContinueLock();
        }
        
        /// <summary>
        /// The message and skip button show before the clip is loaded, so the text appears ahead of
        /// the audio.
        /// </summary>
        private async UniTask SpeakModelAnswer(LlmTtsDialog dialog)
        {
            avatarAndHistoryView.AddBotMessage(dialog.Answer);
            view.ShowSkip();
            
            var clip = await dialog.GetAudioClip();
            await _speaker.SpeakAudioClip(dialog.Answer, clip, _debriefingAssistant.GetAudioSource());
            view.UnlockInputContinueLock();
        }
        
        /// <summary>
        /// Input stays locked until the answer's speech ends or OnProcessorFailure unlocks it.
        /// </summary>
        private void OnSubmit(string validInput)
        {
            view.LockInput();
            _debriefingProcessor.Send(validInput).Forget();
        }

        /// <summary>
        /// An existing DebriefingAssistant is reused without another Init. A frame passes after
        /// activation before the camera target is read. The camera sits 0.5 units out along the
        /// avatar's forward axis, facing the target. Under XR with a main camera, the avatar looks
        /// at the player's view; otherwise it looks at its own camera.
        /// </summary>
        private async UniTask<CharacterGender> InitAssistant(GameObject assistant)
        {
            assistant.SetActive(true);
       
            if (!assistant.TryGetComponent(out _debriefingAssistant))
            {
                _debriefingAssistant = assistant.AddComponent<DebriefingAssistant>();
                _debriefingAssistant.Init();
            }
            
            await UniTask.Yield();
            var target = _debriefingAssistant.GetCameraTarget();
            _assistantCamera.transform.position = target.position + assistant.transform.forward * 0.5f;
            _assistantCamera.transform.LookAt(target);
            
            var mainCamera = Camera.main;
            _debriefingAssistant.SetLookTarget(XRSettings.enabled && mainCamera ? mainCamera.transform : _assistantCamera.transform);

            // Any name containing "DA2-M" gives male, anything else female; the stored gender
            // drives the voice config chosen in InitInternal.
            var gender = !assistant.gameObject.name.Contains("DA2-M") ? CharacterGender.Female : CharacterGender.Male;
            _speaker.SetCharacterTypeGender(CharacterType.Assistant, gender);
            return gender;
        }
        
        /// <summary>
        /// Event handlers stay subscribed here; they are removed only in OnDestroy.
        /// </summary>
        public void Finish()
        {
            view.Finish();
            _speaker.StopSpeaking();
            avatarAndHistoryView.Clean();
            
            if (_debriefingAssistant)
            {
                _debriefingAssistant.Finish();
            }
            
            if (_assistantCamera)
            {
                Object.Destroy(_assistantCamera.targetTexture);
                Object.Destroy(_assistantCamera.gameObject);
            }
        }

        public List<string> GetDebriefingChatHistory()
        {
            return avatarAndHistoryView.History;
        }

        /// <summary>
        /// Removes every handler added in Awake.
        /// </summary>
        private void OnDestroy()
        {
            _promptCts?.Cancel();
            _debriefingProcessor.OnSuccess -= OnProcessorSuccess;
            _debriefingProcessor.OnFailure -= OnProcessorFailure;
            _debriefingReportScroller.OnSuccess -= OnScrollerSuccess;
            _debriefingReportScroller.OnFailure -= OnScrollerFailure;
            view.OnSubmit -= OnSubmit;
            view.OnTryInput -= TryInputHandler;
        }
    }
}
