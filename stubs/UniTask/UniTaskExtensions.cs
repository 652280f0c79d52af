// Stand-in for UniTask's task extensions (Forget, AsUniTask, AttachExternalCancellation,
// TimeoutWithoutException, ContinueWith): a plain stand-in written from this program's callers.
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.Internal;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        // Logs a failure through Debug.LogException; a cancellation is not logged.
        internal static void Publish(Exception exception)
        {
            if (!(exception is OperationCanceledException))
            {
                UnityEngine.Debug.LogException(exception);
            }
        }

        public static void Forget(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            awaiter.OnCompleted(() =>
            {
                try
                {
                    awaiter.GetResult();
                }
                catch (Exception e)
                {
                    Publish(e);
                }
            });
        }

        public static void Forget<T>(this UniTask<T> task) => Forget((UniTask)task);

        public static UniTask<T> AsUniTask<T>(this Task<T> task, bool useCurrentSynchronizationContext = true)
        {
            var promise = new Promise<T>();
            task.ConfigureAwait(useCurrentSynchronizationContext).GetAwaiter().OnCompleted(() =>
            {
                if (task.IsCanceled)
                {
                    promise.TrySetCanceled();
                }
                else if (task.IsFaulted)
                {
                    promise.TrySetException(task.Exception.InnerExceptions.Count == 1 ? task.Exception.InnerException : task.Exception);
                }
                else
                {
                    promise.TrySetResult(task.Result);
                }
            });
            return new UniTask<T>(promise);
        }

        public static UniTask<T> AttachExternalCancellation<T>(this UniTask<T> task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled || task.Status.IsCompleted())
            {
                return task;
            }
            if (cancellationToken.IsCancellationRequested)
            {
                return UniTask.FromCanceled<T>(cancellationToken);
            }
            var promise = new Promise<T>();
            var registration = cancellationToken.Register(() => promise.TrySetCanceled(cancellationToken));
            task.Source.OnCompleted(() =>
            {
                registration.Dispose();
                UniTaskCompletionSource.Forward(task, promise);
            });
            return new UniTask<T>(promise);
        }

        // Races the task against a player-loop delay; the loser is left running (the delay is stopped).
        private static async UniTask<bool> RaceTimeout(UniTask task, TimeSpan timeout, DelayType delayType,
            PlayerLoopTiming timeoutCheckTiming, CancellationTokenSource taskCancellationTokenSource)
        {
            var delayCts = new CancellationTokenSource();
            try
            {
                var delay = UniTask.Delay(timeout, delayType, timeoutCheckTiming, delayCts.Token).SuppressCancellationThrow();
                // When the task fails or is canceled, WhenAny throws here and the returned task
                // fails with it; UniTask's own TimeoutWithoutException catches that and returns
                // true.
                if (await UniTask.WhenAny(task, delay) == 0)
                {
                    task.GetAwaiter().GetResult();
                    return false;
                }
                taskCancellationTokenSource?.Cancel();
                return true;
            }
            finally
            {
                delayCts.Cancel();
            }
        }

        // True when the timeout came first.
        public static UniTask<bool> TimeoutWithoutException(this UniTask task, TimeSpan timeout,
            DelayType delayType = DelayType.DeltaTime, PlayerLoopTiming timeoutCheckTiming = PlayerLoopTiming.Update,
            CancellationTokenSource taskCancellationTokenSource = null)
        {
            return RaceTimeout(task, timeout, delayType, timeoutCheckTiming, taskCancellationTokenSource);
        }

        public static async UniTask ContinueWith(this UniTask task, Action continuationFunction)
        {
            await task;
            continuationFunction();
        }
    }
}
