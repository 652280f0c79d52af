using System.Threading;
using Core.Common;
using Core.Loading;
using Core.Microphone;
using Core.SpeechRecognition;
using Core.SpeechRecognition.OpenAi;
using CoreDesktop.SpeechRecognition.Vosk;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;

namespace CoreDesktop.SpeechRecognition
{
    /// <summary>
    /// The desktop build's recognizers: the online one when asked for, otherwise the offline one that
    /// runs on the language pack downloaded for the current language.
    /// </summary>
    [UsedImplicitly]
    public sealed class SpeechRecognizerProvider : ISpeechRecognizerProvider
    {
        private const string PackagePrefix = "vosk-";

        private readonly IApiAccessProvider _apiAccessProvider;
        private readonly IMicrophoneService _microphoneService;

        public SpeechRecognizerProvider(IApiAccessProvider apiAccessProvider, IMicrophoneService microphoneService)
        {
            _apiAccessProvider = apiAccessProvider;
            _microphoneService = microphoneService;
        }

        public Opt<ISpeechRecognizer> GetSpeechRecognizer(bool useOpenAi)
        {
            if (useOpenAi)
            {
                return Opt<ISpeechRecognizer>.Some(new OpenAiSpeechRecognizer(_apiAccessProvider, _microphoneService));
            }
            return Opt<ISpeechRecognizer>.Some(new VoskSpeechRecognizer(_microphoneService));
        }

        /// <summary>
        /// Fetches (or updates) the offline pack of the current language; the recognizer loads it from
        /// the same folder name.
        /// </summary>
        public UniTask<Res> CheckAndDownloadLanguagePackage(ILoading loading, Opt<ApiAccess> accessOpt, Language language,
            CancellationToken cancellationToken)
        {
            if (language?.CurrentLanguage == null)
            {
                return UniTask.FromResult(Res.Err("No current language"));
            }
            return ZipLoader.Load(PackagePrefix + language.CurrentLanguage.LanguageCode, loading, accessOpt, cancellationToken);
        }
    }
}
