using System;
using System.Net;
using System.Text;
using System.Threading;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine.Networking;

namespace Core.Common
{
    /// <summary>
    /// One call of a backend function, as the API clients make it: the JSON body is POSTed to
    /// "{Endpoint}{function}" with the API key and the session ticket, each when there is one, and read
    /// makes the answer of the response text. A failure, reading included, is an error result; a
    /// network failure also raises ExceptionInNetworkModulesSignal for the caller; cancellation is
    /// thrown.
    /// </summary>
    public static class BackendFunction
    {
        public static async UniTask<Res<T>> Post<T>(ApiAccess access, string function, string jsonBody,
            int timeoutSeconds, string caller, Func<string, T> read, CancellationToken cancellationToken)
        {
            using var request = new UnityWebRequest(access.Endpoint + function, UnityWebRequest.kHttpVerbPOST)
            {
                uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonBody)),
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = timeoutSeconds
            };
            request.SetRequestHeader("Content-Type", "application/json");
            if (!string.IsNullOrWhiteSpace(access.ApiKey)) request.SetRequestHeader("x-functions-key", access.ApiKey);
            if (!string.IsNullOrWhiteSpace(access.SessionTicket)) request.SetRequestHeader("x-session-ticket", access.SessionTicket);

            try
            {
                var r = await request.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);
                if (r.result == UnityWebRequest.Result.ConnectionError) throw new WebException("Connection Error", WebExceptionStatus.ConnectFailure);
                if (r.result != UnityWebRequest.Result.Success) return Res<T>.Err($"[{caller}] {function} failed: {r.error} {r.downloadHandler.text}");
                return Res<T>.Ok(read(r.downloadHandler.text));
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                if (e is UnityWebRequestException or WebException) Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(caller, e);
                return Res<T>.Err(e);
            }
        }
    }
}
