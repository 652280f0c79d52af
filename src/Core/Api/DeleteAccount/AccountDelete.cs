/*
 * Sends an account-deletion request for a PlayFab player and entity to a configured HTTP endpoint
 * and reports the outcome as a Res. Network state, access data and identifiers are checked first,
 * each failure returning a message string. A JSON POST then carries the API key and session
 * ticket. Network exceptions are broadcast through a signal and returned, while cancellation still
 * propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Supyrb;
using UnityEngine.Networking;

namespace Core.Api.DeleteAccount
{
    public static class AccountDelete
    {
        public static async UniTask<Res> Delete(Opt<ApiAccess> accessOpt, string playfabId, string entityId,
            CancellationToken cancellationToken = default)
        {
            // A missing NetworkStable entry counts as stable, so only an explicit false stops the
            // call.
            if (!SessionData.Get(SessionData.Key.NetworkStable, true))
                return "Connection is unstable according to Network Manager, cancelling network operation";
            if (!accessOpt.IsSome(out var access))
                return "[AccountDelete] No access provided";
            if (string.IsNullOrWhiteSpace(access.SessionTicket))
                return "[AccountDelete] No session ticket provided";

            if (string.IsNullOrWhiteSpace(playfabId) || string.IsNullOrWhiteSpace(entityId))
                return "[AccountDelete] Not enough data";

            var values = new Dictionary<string, string>
            {
                {"PlayFabId", playfabId},
                {"EntityId", entityId}
            };
            var jsonString = JsonConvert.SerializeObject(values);

            // byte[] request
            var bytes = Encoding.UTF8.GetBytes(jsonString);

            // The path is appended directly to the endpoint, with no separator added.
            var endpoint = access.Endpoint + "delete-account";
            var request = new UnityWebRequest(endpoint, "POST")
            {
                uploadHandler = new UploadHandlerRaw(bytes),
                downloadHandler = new DownloadHandlerBuffer()
            };
            // UnityWebRequest timeouts are in seconds.
            request.timeout = 30;
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("x-functions-key", access.ApiKey);
            request.SetRequestHeader("x-session-ticket", access.SessionTicket);

            try
            {
                var webRequest = await request.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);

                // A connection error becomes a WebException so it reaches the same catch as thrown
                // network errors, where the signal fires and the exception becomes the returned
                // Res.
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        throw new WebException("Connection Error", WebExceptionStatus.ConnectFailure);
                    case UnityWebRequest.Result.Success:
                        return Res.Ok();
                    default:
                        // Any other result, such as an HTTP error status, returns the response
                        // body as the failure message.
                        return $"[AccountDelete] Failed to process: {webRequest.downloadHandler.text}";
                }
            }
            catch (OperationCanceledException)
            {
                // Rethrown so the general catch below does not turn cancellation into an ordinary
                // failed result.
                throw;
            }
            catch (System.Exception e)
            {
                if (e is UnityWebRequestException or WebException)
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch("AccountDelete", e);
                return e;
            }
        }
    }
}
