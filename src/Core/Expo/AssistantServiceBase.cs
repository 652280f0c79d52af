using System;
using System.Threading;
using Core.Common;
using Core.PF.TitleData;
using Core.UI.ChatAi;
using Core.UI.MessageHint;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Expo
{
    /// <summary>
    /// An assistant of the expo mode: holds the chat view and the hint panel it talks through;
    /// subclasses connect them to their language model or server.
    /// </summary>
    public abstract class AssistantServiceBase : IDisposable
    {
        protected readonly AiChatUiView View;
        protected readonly MessageHintController HintController;

        protected AssistantServiceBase(AiChatUiView view, MessageHintController hintController)
        {
            View = view;
            HintController = hintController;
        }

        public abstract void Init(ExpoSettings settings, AudioSource audioSource, Func<CancellationToken, UniTask<Res>> callHumanAction, ExpoVideoPlayer videoPlayer);

        public abstract void Finish();

        public abstract void Dispose();
    }
}
