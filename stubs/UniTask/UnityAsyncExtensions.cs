// Stand-in for UniTask's Unity bridges (awaiting AsyncOperation and UnityWebRequestAsyncOperation,
// ToUniTask, WithCancellation): a plain stand-in written from this program's callers. Operations are
// polled on the player loop; a web request that does not end in Success throws
// UnityWebRequestException, and cancelling aborts the request.
using System;
using System.Threading;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public static class UnityAsyncExtensions
    {
        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation)
        {
            return ToUniTask(asyncOperation).GetAwaiter();
        }

        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null,
            PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default,
            bool cancelImmediately = false)
        {
            if (asyncOperation == null)
            {
                throw new ArgumentNullException(nameof(asyncOperation));
            }
            if (cancellationToken.IsCancellationRequested)
            {
                return UniTask.FromCanceled(cancellationToken);
            }
            if (asyncOperation.isDone)
            {
                return UniTask.CompletedTask;
            }
            var promise = new Promise();
            LoopScheduler.Wait(promise, timing, () =>
            {
                progress?.Report(asyncOperation.progress);
                return asyncOperation.isDone;
            }, null, cancellationToken, cancelImmediately);
            return new UniTask(promise);
        }

        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation)
        {
            return ToUniTask(asyncOperation).GetAwaiter();
        }

        public static UniTask<UnityWebRequest> WithCancellation(this UnityWebRequestAsyncOperation asyncOperation,
            CancellationToken cancellationToken, bool cancelImmediately = false)
        {
            return ToUniTask(asyncOperation, cancellationToken: cancellationToken, cancelImmediately: cancelImmediately);
        }

        public static UniTask<UnityWebRequest> ToUniTask(this UnityWebRequestAsyncOperation asyncOperation,
            IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            if (asyncOperation == null)
            {
                throw new ArgumentNullException(nameof(asyncOperation));
            }
            var request = asyncOperation.webRequest;
            if (cancellationToken.IsCancellationRequested)
            {
                request.Abort();
                return UniTask.FromCanceled<UnityWebRequest>(cancellationToken);
            }
            if (asyncOperation.isDone)
            {
                return IsError(request)
                    ? UniTask.FromException<UnityWebRequest>(new UnityWebRequestException(request))
                    : UniTask.FromResult(request);
            }
            var promise = new Promise<UnityWebRequest>();
            LoopScheduler.Wait(promise, timing, () =>
                {
                    progress?.Report(asyncOperation.progress);
                    return asyncOperation.isDone;
                },
                () =>
                {
                    if (IsError(request))
                    {
                        promise.TrySetException(new UnityWebRequestException(request));
                    }
                    else
                    {
                        promise.TrySetResult(request);
                    }
                },
                cancellationToken, cancelImmediately, request.Abort);
            return new UniTask<UnityWebRequest>(promise);
        }

        private static bool IsError(UnityWebRequest request)
        {
            var result = request.result;
            return result == UnityWebRequest.Result.ConnectionError
                || result == UnityWebRequest.Result.DataProcessingError
                || result == UnityWebRequest.Result.ProtocolError;
        }
    }
}
