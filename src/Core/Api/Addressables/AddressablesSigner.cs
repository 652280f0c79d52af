/*
 * Requests signed download URLs for a list of addressable keys from a backend function, returning
 * a key-to-URL dictionary or an error. The extension method first checks the session's
 * reachability flag and the access credentials, then POSTs the keys as JSON with API-key and
 * session-ticket headers. Connection failures are thrown and caught so they also notify network
 * listeners through a signal; other failures come back as error results.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

namespace Core.Api.Addressables
{
    public static class AddressablesSigner
    {
        public async static UniTask<Res<Dictionary<string, string>>> SignUrls(
            this Opt<ApiAccess> accessOpt,
            List<string> keys, 
            CancellationToken cancellationToken)
        {
            // A missing reachability entry defaults to true, so the request proceeds unless the
            // flag was explicitly set false.
            if (!SessionData.Get<bool>(SessionData.Key.NetworkReachability, true))
            {
                return "Connection is unstable according to Network Manager, cancelling network operation";
            }
            
            if (!accessOpt.IsSome(out var access))
            {
                return "[AddressablesSigner] No access provided";
            }
                      
            if (string.IsNullOrWhiteSpace(access.SessionTicket))
            {
                return "[AddressablesSigner] No session ticket provided";
            }           
            
            // The anonymous type produces a body shaped as {"keys": [...]}.
            var jsonString = JObject.FromObject(new { keys }).ToString();
            var json2Send = Encoding.UTF8.GetBytes(jsonString);
            // Endpoint is joined directly with "add", with no separator inserted.
            using var w = new UnityWebRequest(access.Endpoint + "add", "POST")
            {
                uploadHandler = new UploadHandlerRaw(json2Send),
                downloadHandler = new DownloadHandlerBuffer()
            };
            // UnityWebRequest.timeout is in seconds.
            w.timeout = 30;
            w.SetRequestHeader("Content-Type", "application/json");
            w.SetRequestHeader("x-functions-key", access.ApiKey);
            w.SetRequestHeader("x-session-ticket", access.SessionTicket);
          
            try
            {
                var r = await w.SendWebRequest().WithCancellation(cancellationToken);

                // Thrown rather than returned so the catch block dispatches the network exception
                // signal.
                if (r.result == UnityWebRequest.Result.ConnectionError)
                {
                    throw new WebException(
                        "Connection Error", WebExceptionStatus.ConnectFailure);
                }                                
                            
                // Other failures such as HTTP errors return the response text without raising the
                // signal.
                if (r.result != UnityWebRequest.Result.Success)
                {
                    return "[AddressablesSigner] Failed to retrieve download info, loading from cache: " +
                           r.downloadHandler.text;
                }
                var bundleUrls = JsonConvert.DeserializeObject<Dictionary<string, string>>(r.downloadHandler.text);

                return bundleUrls!;
            }
            catch (Exception e)
            {
                // Only these two exception types raise the signal, though every caught exception,
                // cancellation included, is returned as the failure.
                if (e is UnityWebRequestException or WebException)
                {
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(
                        nameof(AddressablesSigner), e, nameof(SignUrls));
                }
                return e;    
            }
        }
    }
}
