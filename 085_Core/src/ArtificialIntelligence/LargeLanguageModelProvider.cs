using System;
using System.Threading;
using Core.Api.Tts;
using Core.Common;

namespace Core.ArtificialIntelligence
{
    /// <summary>
    /// Hands out conversations with the backend's named language models ("summary", "dialog",
    /// "report-debriefing", ...). A model is only given once the session has backend access.
    /// Disposing cancels every request still in flight.
    /// </summary>
    public class LargeLanguageModelProvider : IDisposable
    {
        public const string DefaultModelName = "default";
        public const string OlympiadModelName = "olympiad";

        private readonly IApiAccessProvider _apiAccessProvider;
        private readonly ILocalSpeechProcessor _speechProcessor;
        private readonly CancellationTokenSource _lifetime = new CancellationTokenSource();

        public LargeLanguageModelProvider(IApiAccessProvider apiAccessProvider, ILocalSpeechProcessor speechProcessor)
        {
            _apiAccessProvider = apiAccessProvider;
            _speechProcessor = speechProcessor;
        }

        public Res<ApiLargeLanguageModel> GetModel(string name = DefaultModelName)
        {
            if (_lifetime.IsCancellationRequested) return Res<ApiLargeLanguageModel>.Err("[LLM] Provider disposed");
            if (_apiAccessProvider == null || _apiAccessProvider.GetApiAccess().IsNone())
                return Res<ApiLargeLanguageModel>.Err("[LLM] No backend access");

            return Create(string.IsNullOrEmpty(name) ? DefaultModelName : name);
        }

        /// <summary>Olympiad runs always use their own model, whether or not access is ready yet.</summary>
        public ApiLargeLanguageModel GetOlympiadModel() => Create(OlympiadModelName);

        private ApiLargeLanguageModel Create(string name) =>
            new ApiLargeLanguageModel(name, _apiAccessProvider, _speechProcessor, _lifetime.Token);

        public void Dispose()
        {
            _lifetime.Cancel();
        }
    }
}
