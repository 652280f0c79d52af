/*
 * Gives the web platform one speech recognizer built from the injected API access provider and
 * microphone service. It treats language packages as always available by reporting success without
 * downloading anything.
 */
using Core.Common;
using Core.Loading;
using Core.Microphone;
using Core.SpeechRecognition;
using Core.SpeechRecognition.OpenAi;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;

namespace Platform.Web
{
	[UsedImplicitly]
	internal sealed class WebSpeechRecognizerProvider : ISpeechRecognizerProvider
	{
		private readonly IApiAccessProvider _apiAccessProvider;
		private readonly IMicrophoneService _microphoneService;

		public WebSpeechRecognizerProvider(IApiAccessProvider apiAccessProvider, IMicrophoneService microphoneService)
		{
			_apiAccessProvider = apiAccessProvider;
			_microphoneService = microphoneService;
		}

		/// <summary>
		/// The useOpenAi flag is ignored; every call builds a new OpenAI recognizer.
		/// </summary>
		public Opt<ISpeechRecognizer> GetSpeechRecognizer(bool useOpenAi)
		{
			return new OpenAiSpeechRecognizer(_apiAccessProvider, _microphoneService);
		}

		public UniTask<Res> CheckAndDownloadLanguagePackage(ILoading loading, Opt<ApiAccess> accessOpt, Language language,
			System.Threading.CancellationToken cancellationToken)
		{
			return UniTask.FromResult(Res.Ok());
		}
	}
}
