/*
 * Keeps one conversation with a named backend model. The history starts with system messages, and
 * each successful Send appends the user's question and the model's answer, so the next request
 * carries the whole exchange. A request stops when either the caller's token or the lifetime token
 * handed in at construction is cancelled. SendTts builds on Send and pairs the answer with a voice
 * for later synthesis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Api.Tts;
using Core.Common;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.ArtificialIntelligence
{
    /// <summary>
    /// A conversation with one named model of the backend's language-model function
    /// ("{Endpoint}llm"). System messages prime it; every Send adds the question and the answer
    /// to the history that goes with the next request.
    /// </summary>
    public class ApiLargeLanguageModel
    {
        public class Message
        {
            [JsonProperty("role")] public string Role;
            [JsonProperty("content")] public string Content;
        }

        public readonly string ModelName;
        /// <summary>
        /// The timeout is public and mutable and is read on each Send, so a change applies from the
        /// next request on.
        /// </summary>
        public int TimeoutSeconds = 120;

        private readonly IApiAccessProvider _apiAccessProvider;
        private readonly ILocalSpeechProcessor _speechProcessor;
        private readonly CancellationToken _lifetime;
        private readonly List<Message> _messages = new List<Message>();

        public IReadOnlyList<Message> Messages => _messages;

        public ApiLargeLanguageModel(string modelName, IApiAccessProvider apiAccessProvider,
            ILocalSpeechProcessor speechProcessor, CancellationToken lifetime)
        {
            ModelName = modelName ?? string.Empty;
            _apiAccessProvider = apiAccessProvider;
            _speechProcessor = speechProcessor;
            _lifetime = lifetime;
        }

        public void AddSystemMessage(string content) => _messages.Add(new Message { Role = "system", Content = content ?? string.Empty });

        /// <summary>
        /// System messages are kept wherever they stand, so the model's priming survives a reset of
        /// the dialogue.
        /// </summary>
        public void ClearHistory() => _messages.RemoveAll(m => m.Role != "system");

        public async UniTask<Res<string>> Send(string question, CancellationToken cancellationToken = default)
        {
            if (!SessionData.Get(SessionData.Key.ConnectionHealthy, true)) return Res<string>.Err("[LLM] Connection is unstable, cancelling network operation");
            var accessOpt = _apiAccessProvider?.GetApiAccess() ?? Opt<ApiAccess>.None();
            if (!accessOpt.IsSome(out var access)) return Res<string>.Err("[LLM] Failed to send: no access");

            // The outgoing list is a copy with the question appended. _messages stays untouched
            // until an answer arrives, so a failed or cancelled request leaves the history
            // unchanged.
            var outgoing = _messages.Concat(new[] { new Message { Role = "user", Content = question ?? string.Empty } }).ToList();
            var body = JsonConvert.SerializeObject(new { Model = ModelName, Messages = outgoing });

            // The linked source stops the request when either token is cancelled. The using
            // statement disposes it once the method finishes.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _lifetime);
            var res = await BackendFunction.Post(access, "llm", body, TimeoutSeconds, nameof(ApiLargeLanguageModel),
                text => JObject.Parse(text)["Output"]?.ToString(), linked.Token);
            if (res.IsErr(out Exception error, out var answer)) return Res<string>.Err(error);
            // A reply without an "Output" field parses to null and is treated as an error, and the
            // history is not updated.
            if (answer == null) return Res<string>.Err("[LLM] Response has no output");

            // outgoing.Last() is the user message built above, so the history gains the question
            // and then the answer, in that order.
            _messages.Add(outgoing.Last());
            _messages.Add(new Message { Role = "assistant", Content = answer });
            return Res<string>.Ok(answer);
        }

        /// <summary>Sends the question and wraps the answer with the voice it is to be spoken in.</summary>
        public async UniTask<Res<LlmTtsDialog>> SendTts(string question, VoiceConfig voiceConfig, CancellationToken cancellationToken = default)
        {
            var res = await Send(question, cancellationToken);
            if (res.IsErr(out Exception error, out var answer)) return Res<LlmTtsDialog>.Err(error);
            // The dialog gets the same access provider and speech processor, so it can synthesize
            // the audio later. A failed Send returns its error without creating a dialog.
            return new LlmTtsDialog(question, answer, voiceConfig, _apiAccessProvider, _speechProcessor);
        }
    }
}
