/*
 * Turns a callback-style PlayFab client call into an awaitable that yields either the result or a
 * PlayFabError.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using PlayFab;

namespace Core.PF.Util
{
    public static class PlayfabAdapter
    {
        public static async UniTask<Res<T2, PlayFabError>> A<T1, T2>(T1 request,
            Action<T1, Action<T2>, Action<PlayFabError>, object, Dictionary<string, string>>
                playfabClientApiFunction, CancellationToken token = default)
        {
            Res<T2, PlayFabError> result = null;

            try
            {
                // Both callbacks store into the same local through implicit conversions; the
                // trailing defaults pass no custom data or extra headers.
                playfabClientApiFunction(request, r => result = r, e => result = e, default, default);
                await UniTask.WaitUntil(() => result != null, cancellationToken: token);

                return result;
            }
            catch (Exception e)
            {
                // Cancellation ends only the wait and is rethrown; any other exception, such as
                // one thrown synchronously by the call, becomes an Unknown PlayFabError.
                if (e is OperationCanceledException) throw;
                
                return new PlayFabError
                {
                    Error = PlayFabErrorCode.Unknown,
                    ErrorMessage = e.ToString()
                };
            }
        }
    }
}
