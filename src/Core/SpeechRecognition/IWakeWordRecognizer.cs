using System;
using System.Threading;
using Core.Common;
using Core.Loading;
using Cysharp.Threading.Tasks;

namespace Core.SpeechRecognition
{
    /// <summary>
    /// Listens for one start word and raises OnStartWordRecognized when it is heard.
    /// </summary>
    public interface IWakeWordRecognizer : IDisposable
    {
        bool Initialized { get; }
        event Action OnStartWordRecognized;
        Res Initialize(string startWord);
        void StartRecording();
        void StopRecording();
        UniTask<Res> CheckAndDownloadLanguagePackage(ILoading loading, Opt<ApiAccess> accessOpt, CancellationToken cancellationToken);
    }
}
