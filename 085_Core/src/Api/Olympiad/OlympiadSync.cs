using System;
using System.Net;
using System.Text;
using System.Threading;
using Core.Common;
using Core.Olympiad;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Core.Api.Olympiad
{
    /// <summary>
    /// Sends a participant's olympiad record to the backend's "olympiad-sync" function, which keeps the
    /// organisers' portal up to date.
    /// </summary>
    public static class OlympiadSync
    {
        public static async UniTask<Res> Sync(Opt<ApiAccess> accessOpt, OlympiadUserInfo info, CancellationToken cancellationToken)
        {
            if (!SessionData.Get<bool>(SessionData.Key.NetworkReachability, true))
                return "Connection is unstable according to Network Manager, cancelling network operation";

            if (!accessOpt.IsSome(out var access))
                return "[OlympiadSync] No access provided";

            if (string.IsNullOrWhiteSpace(access.SessionTicket))
                return "[OlympiadSync] No session ticket provided";

            if (info == null)
                return "[OlympiadSync] No olympiad data provided";

            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(info));
            var request = new UnityWebRequest(access.Endpoint + "olympiad-sync", UnityWebRequest.kHttpVerbPOST)
            {
                uploadHandler = new UploadHandlerRaw(body),
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = 60
            };
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("x-functions-key", access.ApiKey);
            request.SetRequestHeader("x-session-ticket", access.SessionTicket);

            try
            {
                var r = await request.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);
                if (r.result == UnityWebRequest.Result.ConnectionError)
                    throw new WebException("Connection Error", WebExceptionStatus.ConnectFailure);

                if (r.result != UnityWebRequest.Result.Success)
                    return "[OlympiadSync] Failed to sync olympiad data: " + r.downloadHandler.text;

                return Res.Ok();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                if (e is UnityWebRequestException || e is WebException)
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(OlympiadSync), e);
                return e;
            }
        }
    }
}
