/*
 * Connects the chat UI to the LLM processor and the speaker. Submitting input locks the view and
 * sends the text to ExpoChatProcessor. A success clears the field and speaks the answer while
 * showing it as a hint; a failure unlocks input and shows a warning. Init must run before any
 * answer plays, because it creates the speaker and gives it the AudioSource; it also hands the
 * processor MarkStep and ResetSteps for recording three step summaries. Finish stops speech and
 * resets the steps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Core.Books;
using Core.Common;
using Core.Expo;
using Core.PF.TitleData;
using Core.Signals;
using Core.SpeechKit;
using Core.UI.ChatAi;
using Core.UI.MessageHint;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;

namespace Core.Expo.Chat
{
    public class LocalAssistantServiceBase : AssistantServiceBase

    {
        /// <summary>
        /// Three slots, one per step 1 to 3, created by ResetSteps; an empty string means the step
        /// is not yet recorded.
        /// </summary>
        private List<string> _steps;
        private readonly ExpoChatProcessor _expoChatProcessor;
        private ExpoSpeaker _expoSpeaker;
        
        public LocalAssistantServiceBase(AiChatUiView view, MessageHintController hintController) 
            : base(view, hintController)
        {
            this.View.OnSubmit += this.Submit;
            // Typing again interrupts the spoken answer, which cancels Speak and runs PlayAnswer's
            // cleanup.
            this.View.OnTryInput += this.StopSpeaking;
            this._expoChatProcessor = new ExpoChatProcessor();
            this._expoChatProcessor.OnSuccess += this.OnSuccess;
            this._expoChatProcessor.OnFailure += this.OnLlmFailure;
        }
        
        private void ResetSteps() => this._steps = new List<string>() { "", "", "" };

        private void StopSpeaking() => this._expoSpeaker?.Stop();

        private void OnLlmFailure(Exception exception)
        {
            this.View.UnlockInputCancelLock();
            
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(323)));
            Debug.LogError($"OnLlmFailure: {exception}");
        }
        
        private void OnSuccess(string question, string answer)
        {
            this.View.ClearInputField();
            
            // Runs without awaiting, so the success handler returns while playback continues.
            this.PlayAnswer(answer).Forget();
        }

        private async UniTask PlayAnswer(string text)
        {
            try
            {
                // The callback runs once playback starts, so the hint panel and skip control
                // appear only when audio is actually playing, with the clip length passed to the
                // hint.
                var result = await this._expoSpeaker.Speak(text, audioLength =>
                {
                    this.HintController.SetActivePanel(true);
                    this.HintController.SetText(text, CharacterType.Model, audioLength);
                    this.View.ShowSkip();
                });
                if(result.IsErr(out var exception)) Debug.LogError(exception);
            }
            finally
            {
                this.HintController.SetActivePanel(false);
                this.View.UnlockInputContinueLock();
            }
        }

        private void Submit(string validInput)
        {
            this.View.LockInput();
            this._expoChatProcessor.Send(validInput).Forget();
        }

        public override void Init(ExpoSettings settings, AudioSource audioSource, Func<CancellationToken, UniTask<Res>> callHumanAction, ExpoVideoPlayer videoPlayer)
        {
            this._expoChatProcessor.Init(settings.Llm, this.MarkStep, this.ResetSteps, callHumanAction, videoPlayer);
            // Keeps one speaker across repeated Init calls, but reassigns the AudioSource each
            // time.
            this._expoSpeaker ??= new ExpoSpeaker(settings.Tts);
            this._expoSpeaker.AudioSource = audioSource;
            this.View.Init(true);
            this.View.SetVisible(true);
        }
        private Res MarkStep(string stepString, string summary)
        {
            // Example: "2" writes slot index 1, "0" or "4" returns a range error, and "x" returns
            // a parse error; an empty summary is stored as "-".
            if (!int.TryParse(stepString, out var iStep)) return $"Failed to parse step of value: {stepString}";
            if(iStep < 1 || iStep > 3) return $"Step {iStep} is out of range";
            this._steps[iStep - 1] = summary.IsNullOrEmpty() ? "-" : summary;
            return Res.Ok();
        }

        public override void Finish()
        {
            if (this._expoSpeaker != null)
            {
                this._expoSpeaker.Stop();
                // With the AudioSource cleared, any later Speak returns an error until Init
                // assigns a new source.
                this._expoSpeaker.AudioSource = null;
            }
            this.View.Finish();
            this.View.SetVisible(false);
            this.ResetSteps();
        }

        public override void Dispose()
        {
            this._expoSpeaker?.Dispose();
            this._expoChatProcessor.OnSuccess -= this.OnSuccess;
            this._expoChatProcessor.OnFailure -= this.OnLlmFailure;
            this._expoChatProcessor.Dispose();
            this.View.OnSubmit -= this.Submit;
            this.View.OnTryInput -= this.StopSpeaking;
        }
    }
}
