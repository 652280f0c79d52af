using System.Threading;
using Core.Common;
using Core.Loading;
using Cysharp.Threading.Tasks;

namespace Core.SpeechRecognition
{
    /// <summary>Gives the build's speech recognizer and fetches what it needs for a language.</summary>
    public interface ISpeechRecognizerProvider
    {
        Opt<ISpeechRecognizer> GetSpeechRecognizer(bool useOpenAi);

        UniTask<Res> CheckAndDownloadLanguagePackage(ILoading loading, Opt<ApiAccess> accessOpt, Language language,
            CancellationToken cancellationToken);
    }
}
