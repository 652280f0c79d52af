/*
 * Posts raw audio bytes to the access endpoint's transcribe path and returns the reply's "Output"
 * value as a string result. Three guards run first, in order: the session's connection-health
 * flag, access presence and a non-blank session ticket. Cancellation propagates as an exception,
 * while network exceptions are broadcast through a signal and then returned as an error result.
 */
using System;
using System.Net;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Core.Common;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Core.Signals;

namespace Core.Api.Transcribe
{
    public static class Transcriber
    {
        public static async UniTask<Res<string>> Process(Opt<ApiAccess> accessOpt, byte[] data, CancellationToken cancellationToken)
        {
            // An unset flag counts as healthy because the default is true.
            if (!SessionData.Get(SessionData.Key.ConnectionHealthy, true)) return Res<string>.Err("Connection is unstable according to Network Manager, cancelling network operation");
            if (!accessOpt.IsSome(out var access)) return Res<string>.Err("[Transcriber] Failed to send: no access");
            if (string.IsNullOrWhiteSpace(access.SessionTicket)) return Res<string>.Err("[Transcriber] Failed to send: no sessionTicket");

            // The endpoint is joined with no separator, so it must end with a slash; the timeout
            // is 300 seconds.
            var req = new UnityWebRequest($"{access.Endpoint}transcribe", "POST")
            {
                uploadHandler = new UploadHandlerRaw(data),
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = 300
            };
            req.SetRequestHeader("Content-Type", "audio/wav");
            req.SetRequestHeader("x-functions-key", access.ApiKey);
            req.SetRequestHeader("x-session-ticket", access.SessionTicket);

            try
            {
                var res = await req.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);

                // A connection failure becomes a WebException so the catch below dispatches the
                // network signal.
                if (res.result == UnityWebRequest.Result.ConnectionError) throw new WebException("Connection Error", WebExceptionStatus.ConnectFailure);
                if (res.result != UnityWebRequest.Result.Success) return Res<string>.Err($"[Transcriber] Failed to retrieve download info, loading from cache: {res.downloadHandler.text}");

                // The reply must be a flat JSON object of strings; a missing "Output" key throws
                // and is returned as an error without a signal.
                return Res<string>.Ok(JsonConvert.DeserializeObject<Dictionary<string, string>>(res.downloadHandler.text)["Output"]);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                if (ex is UnityWebRequestException or WebException) Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(Transcriber), ex);

                // The exception converts implicitly to an error result.
                return ex;
            }
        }
    }
}
