using System;
using System.Threading;
using Core.Api.Tts;
using Core.Common;
using Zenject;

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
        private readonly DiContainer _container;
        private readonly CancellationTokenSource _lifetime = new CancellationTokenSource();
        private ILocalSpeechProcessor _speechProcessor;

        // The installer creates the provider before the speech processor is bound, so the
        // processor is looked up when the first model is handed out.
        public LargeLanguageModelProvider(IApiAccessProvider apiAccessProvider, DiContainer container)
        {
            _apiAccessProvider = apiAccessProvider;
            _container = container;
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

        private ApiLargeLanguageModel Create(string name)
        {
            _speechProcessor ??= _container?.TryResolve<ILocalSpeechProcessor>();
            return new ApiLargeLanguageModel(name, _apiAccessProvider, _speechProcessor, _lifetime.Token);
        }

        public void Dispose()
        {
            _lifetime.Cancel();
        }
    }
}
