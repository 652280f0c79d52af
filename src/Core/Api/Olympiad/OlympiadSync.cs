/*
 * Posts a participant's olympiad record, serialized as JSON, to the backend's "olympiad-sync"
 * function. It first checks reachability, access, session ticket and data, and each failed check
 * returns its message.
 */
using System.Threading;
using Core.Common;
using Core.Olympiad;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;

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

            // The reply text is not parsed. Only the outcome reaches the caller, as a plain Res.
            // The timeout is 60 seconds.
            var res = await BackendFunction.Post(access, "olympiad-sync", JsonConvert.SerializeObject(info), 60,
                nameof(OlympiadSync), text => text, cancellationToken);
            return res.ToRes();
        }
    }
}
