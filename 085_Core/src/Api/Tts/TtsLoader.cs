using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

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
            var missing = (requests ?? new List<SpeechLoadRequest>())
                .Where(r => !string.IsNullOrWhiteSpace(r.Text))
                .GroupBy(r => r.Key)
                .Select(g => g.First())
                .Where(r => !File.Exists(DirectoryPath.LocalAudioDir + r.Key))
                .ToList();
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

            using var req = new UnityWebRequest($"{access.Endpoint}tts", "POST")
            {
                uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)),
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = 300
            };
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("x-functions-key", access.ApiKey);
            if (!string.IsNullOrWhiteSpace(access.SessionTicket)) req.SetRequestHeader("x-session-ticket", access.SessionTicket);

            try
            {
                var res = await req.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);
                if (res.result == UnityWebRequest.Result.ConnectionError) throw new WebException("Connection Error", WebExceptionStatus.ConnectFailure);
                if (res.result != UnityWebRequest.Result.Success) return Res<SpeechLoadResponse>.Err($"[TtsLoader] Synthesis failed: {res.error} {res.downloadHandler.text}");

                var output = JObject.Parse(res.downloadHandler.text)["Output"];
                var batch = output?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>();
                return new SpeechLoadResponse(batch);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (ex is UnityWebRequestException or WebException) Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(TtsLoader), ex);
                return ex;
            }
        }
    }
}
