// Stand-in for UniTask's Addressables bridge (awaiting AsyncOperationHandle, ToUniTask):
// a plain stand-in written from this program's callers. The task ends when the handle's Completed fires;
// a failed handle throws its OperationException. A handle already released counts as complete.
using System;
using System.Threading;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Cysharp.Threading.Tasks
{
    public static class AddressablesAsyncExtensions
    {
        public static UniTask.Awaiter GetAwaiter(this AsyncOperationHandle handle) { return ToUniTask(handle).GetAwaiter(); }

        public static UniTask ToUniTask(this AsyncOperationHandle handle, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false, bool autoReleaseWhenCanceled = false)
        {
            if (cancellationToken.IsCancellationRequested) return UniTask.FromCanceled(cancellationToken);
            if (!handle.IsValid()) return UniTask.CompletedTask;
            // UniTask returns an already finished task when the handle is done, but this version
            // waits for Completed even then. A handler added to an operation that is already done
            // runs on a later frame when a main-thread context exists, so the await can resume
            // later than it would with UniTask.
            var promise = new Promise();
            Track(handle, promise, h =>
            {
                if (h.Status == AsyncOperationStatus.Succeeded) promise.TrySetResult();
                else promise.TrySetException(h.OperationException ?? new Exception("Operation failed"));
            }, progress, timing, cancellationToken, cancelImmediately, autoReleaseWhenCanceled);
            return new UniTask(promise);
        }

        // The callers' older argument order: timing first.
        public static UniTask ToUniTask(this AsyncOperationHandle handle, PlayerLoopTiming timing, CancellationToken cancellationToken = default)
        {
            return ToUniTask(handle, null, timing, cancellationToken);
        }

        public static UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle, PlayerLoopTiming timing, CancellationToken cancellationToken = default)
        {
            return ToUniTask(handle, null, timing, cancellationToken);
        }

        public static UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle, PlayerLoopTiming timing, IProgress<float> progress, CancellationToken cancellationToken = default)
        {
            return ToUniTask(handle, progress, timing, cancellationToken);
        }

        public static UniTask<T>.Awaiter GetAwaiter<T>(this AsyncOperationHandle<T> handle) { return ToUniTask(handle).GetAwaiter(); }

        public static UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false, bool autoReleaseWhenCanceled = false)
        {
            if (cancellationToken.IsCancellationRequested) return UniTask.FromCanceled<T>(cancellationToken);
            if (!handle.IsValid()) return UniTask.FromResult(default(T));
            var promise = new Promise<T>();
            Track(handle, promise, h =>
            {
                if (h.Status == AsyncOperationStatus.Succeeded) promise.TrySetResult(h.Convert<T>().Result);
                else promise.TrySetException(h.OperationException ?? new Exception("Operation failed"));
            }, progress, timing, cancellationToken, cancelImmediately, autoReleaseWhenCanceled);
            return new UniTask<T>(promise);
        }

        private static void Track(AsyncOperationHandle handle, Promise promise, Action<AsyncOperationHandle> finish, IProgress<float> progress,
            PlayerLoopTiming timing, CancellationToken cancellationToken, bool cancelImmediately, bool autoReleaseWhenCanceled)
        {
            handle.Completed += h => finish(h);
            Action onCanceled = null;
            if (autoReleaseWhenCanceled) onCanceled = () => { if (handle.IsValid()) Addressables.Release(handle); };
            LoopScheduler.Wait(promise, timing, () =>
            {
                if (progress != null && handle.IsValid()) progress.Report(handle.PercentComplete);
                return promise.IsCompleted;
            }, () => { }, cancellationToken, cancelImmediately, onCanceled);
        }
    }
}
