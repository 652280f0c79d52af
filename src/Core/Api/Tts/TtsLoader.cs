/*
 * Reduces the requests to the phrases that still need audio and posts them in one batch to the
 * backend's "tts" function. It returns the reply's key-to-address map for downloading. An empty
 * map means nothing had to be synthesized.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Api.Tts
{
    /// <summary>
    /// Client of the backend's text-to-speech function ("{Endpoint}tts"). It asks the server to
    /// synthesize every phrase not yet cached on disk and returns where each file can be fetched.
    /// </summary>
    public static class TtsLoader
    {
        public static async UniTask<Res<SpeechLoadResponse>> SynthesizeCache(Opt<ApiAccess> accessOpt,
            List<SpeechLoadRequest> requests, CancellationToken cancellationToken = default)
        {
            // Blank texts are dropped. Requests with the same key (same text and voice) are sent
            // once. A phrase whose file already sits in the local audio folder is skipped. For
            // example, three requests, two of them identical and uncached and one already cached,
            // send one phrase.
            var missing = (requests ?? new List<SpeechLoadRequest>())
                .Where(r => !string.IsNullOrWhiteSpace(r.Text))
                .GroupBy(r => r.Key)
                .Select(g => g.First())
                .Where(r => !File.Exists(DirectoryPath.LocalAudioDir + r.Key))
                .ToList();
            // This return comes before the connection and access checks, so a fully cached batch
            // succeeds even offline.
            if (missing.Count == 0) return new SpeechLoadResponse(new Dictionary<string, string>());

            if (!SessionData.Get(SessionData.Key.ConnectionHealthy, true)) return Res<SpeechLoadResponse>.Err("[TtsLoader] Connection is unstable, cancelling network operation");
            if (!accessOpt.IsSome(out var access)) return Res<SpeechLoadResponse>.Err("[TtsLoader] Failed to send: no access");

            var body = JsonConvert.SerializeObject(new
            {
                Requests = missing.Select(r => new
                {
                    r.Key,
                    r.Text,
                    r.VoiceConfig.Voice,
                    r.VoiceConfig.LanguageCode,
                    r.VoiceConfig.Speed,
                }),
            });

            // A reply without an "Output" field gives an empty map rather than an error. The
            // timeout is 300 seconds.
            return await BackendFunction.Post(access, "tts", body, 300, nameof(TtsLoader),
                text => new SpeechLoadResponse(JObject.Parse(text)["Output"]?.ToObject<Dictionary<string, string>>()
                                               ?? new Dictionary<string, string>()),
                cancellationToken);
        }
    }
}
