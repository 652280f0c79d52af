/*
 * Fetches a country code string from the API's location endpoint and wraps the outcome in a Res
 * result. Before sending the GET request, the method checks a session flag for network stability,
 * then the access option and the session ticket, and returns an error result if any check fails.
 * Cancellation is rethrown to the caller. Connection and web exceptions are also dispatched
 * through a signal so other network code can react.
 */
using System.Net;
using System.Threading;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using UnityEngine.Networking;

namespace Core.Api.Location
{
    public static class LocationApi
    {
        public static async UniTask<Res<string>> GetContryCode(
            Opt<ApiAccess> accessOpt,
            CancellationToken cancellationToken)
        {
            // The default of true means a missing key counts as stable, so the request only stops
            // when the flag is explicitly false.
            if (!SessionData.Get<bool>(SessionData.Key.IS_NETWORK_STABLE, true))
                return Res<string>.Err("Connection is unstable according to Network Manager, cancelling network operation");

            if (!accessOpt.IsSome(out ApiAccess access))
                return Res<string>.Err("[LocationApi] No access provided");

            if (string.IsNullOrWhiteSpace(access.SessionTicket))
                return Res<string>.Err("[LocationApi] No session ticket provided");

            var webRequest = new UnityWebRequest($"{access.Endpoint}location", "GET")
            {
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = 30
            };

            webRequest.SetRequestHeader("Content-Type", "text/plain; charset=utf-8");
            webRequest.SetRequestHeader("x-functions-key", access.ApiKey);
            webRequest.SetRequestHeader("x-session-ticket", access.SessionTicket);

            try
            {
                // Passing the token means a cancelled request surfaces as
                // OperationCanceledException, which the first catch rethrows.
                UnityWebRequest result = await webRequest.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);
                
                // This is thrown rather than returned so that the general catch dispatches the
                // network signal for it.
                if (result.result == UnityWebRequest.Result.ConnectionError)
                    throw new WebException("Connection Error", WebExceptionStatus.ConnectFailure);

                if (result.result != UnityWebRequest.Result.Success)
                    return Res<string>.Err($"[LocationApi] Failed to retrieve location info: {result.downloadHandler.text}");
                
                // The response body, trimmed of surrounding whitespace, is taken as the country
                // code.
                string token = result.downloadHandler.text.Trim();

                return Res<string>.Ok(token);
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                if (ex is UnityWebRequestException or WebException)
                {
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(
                        nameof(LocationApi),
                        ex,
                        nameof(GetContryCode));
                }
                
                // This relies on an implicit conversion from the exception to an error result;
                // exception types other than the two above return without the signal.
                return ex;
            }
        }
    }
}
