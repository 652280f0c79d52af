/*
 * Runs one chat exchange at a time against ExpoLlm and reports the result through events. Init
 * must run before Send, because _llm stays null until then. Each Send cancels the request still in
 * flight, so only the newest question can raise OnSuccess (with the question and answer) or
 * OnFailure.
 */
using System;
using System.Threading;
using Core.Common;
using Core.PF.TitleData;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Expo.Chat
{
    public sealed class ExpoChatProcessor : IDisposable
    {
        private ExpoLlm _llm;

        private CancellationTokenSource _cts;

        public event Action<string, string> OnSuccess;
        public event Action<Exception> OnFailure;

        public void Init(ExpoSettings.LlmSettings settings, Func<string, string, Res> mark, Action restart,
            Func<CancellationToken, UniTask<Res>> callHumanAction, ExpoVideoPlayer videoPlayer)
        {
            // Cancels a pending send before swapping in a new ExpoLlm. The new instance has no
            // previous response id, so the next question starts a new conversation.
            _cts?.Cancel();
            _llm = new ExpoLlm(settings, mark, restart, callHumanAction, videoPlayer);
        }

        public async UniTaskVoid Send(string question)
        {
            // Cancelling the earlier source makes a request still waiting on the network throw
            // instead of returning, so that older send raises neither event.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            if ((await _llm.Send(question, _cts.Token)).IsErr(out var e, out var ok))
            {
                OnFailure?.Invoke(e);
            }
            else
            {
                OnSuccess?.Invoke(question, ok);
            }
        }

        public void Dispose()
        {
            _cts?.Cancel();
            _cts?.Dispose();
        }
    }
}
