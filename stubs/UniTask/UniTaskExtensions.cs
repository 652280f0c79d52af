// Stand-in for UniTask's task extensions (Forget, AsUniTask, AsTask, AttachExternalCancellation,
// Timeout, TimeoutWithoutException, ContinueWith): a plain stand-in written from this program's callers.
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

        public static void Forget(this UniTask task, Action<Exception> exceptionHandler, bool handleExceptionOnMainThread = true)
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
                    if (exceptionHandler == null)
                    {
                        Publish(e);
                    }
                    else if (handleExceptionOnMainThread && !UnityEngine.PlayerLoopRunner.IsMainThread)
                    {
                        UnityEngine.PlayerLoopRunner.MainThreadContext.Post(_ => exceptionHandler(e), null);
                    }
                    else
                    {
                        exceptionHandler(e);
                    }
                }
            });
        }

        // A Task's outcome as a UniTask; by default it resumes in the caller's synchronization context.
        public static UniTask AsUniTask(this Task task, bool useCurrentSynchronizationContext = true)
        {
            var promise = new Promise();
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
                    promise.TrySetResult();
                }
            });
            return new UniTask(promise);
        }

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

        public static async Task AsTask(this UniTask task)
        {
            await task;
        }

        public static async Task<T> AsTask<T>(this UniTask<T> task)
        {
            return await task;
        }

        // The task, or a cancellation as soon as the token is cancelled (the task itself goes on).
        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled || task.Status.IsCompleted())
            {
                return task;
            }
            if (cancellationToken.IsCancellationRequested)
            {
                return UniTask.FromCanceled(cancellationToken);
            }
            var promise = new Promise();
            var registration = cancellationToken.Register(() => promise.TrySetCanceled(cancellationToken));
            task.Source.OnCompleted(() =>
            {
                registration.Dispose();
                UniTaskCompletionSource.Forward(task, promise);
            });
            return new UniTask(promise);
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

        public static async UniTask Timeout(this UniTask task, TimeSpan timeout, DelayType delayType = DelayType.DeltaTime,
            PlayerLoopTiming timeoutCheckTiming = PlayerLoopTiming.Update, CancellationTokenSource taskCancellationTokenSource = null)
        {
            if (await RaceTimeout(task, timeout, delayType, timeoutCheckTiming, taskCancellationTokenSource))
            {
                throw new TimeoutException("Exceed Timeout:" + timeout);
            }
        }

        public static async UniTask<T> Timeout<T>(this UniTask<T> task, TimeSpan timeout, DelayType delayType = DelayType.DeltaTime,
            PlayerLoopTiming timeoutCheckTiming = PlayerLoopTiming.Update, CancellationTokenSource taskCancellationTokenSource = null)
        {
            if (await RaceTimeout(task, timeout, delayType, timeoutCheckTiming, taskCancellationTokenSource))
            {
                throw new TimeoutException("Exceed Timeout:" + timeout);
            }
            return task.GetAwaiter().GetResult();
        }

        // True when the timeout came first.
        public static UniTask<bool> TimeoutWithoutException(this UniTask task, TimeSpan timeout,
            DelayType delayType = DelayType.DeltaTime, PlayerLoopTiming timeoutCheckTiming = PlayerLoopTiming.Update,
            CancellationTokenSource taskCancellationTokenSource = null)
        {
            return RaceTimeout(task, timeout, delayType, timeoutCheckTiming, taskCancellationTokenSource);
        }

        public static async UniTask<(bool IsTimeout, T Result)> TimeoutWithoutException<T>(this UniTask<T> task, TimeSpan timeout,
            DelayType delayType = DelayType.DeltaTime, PlayerLoopTiming timeoutCheckTiming = PlayerLoopTiming.Update,
            CancellationTokenSource taskCancellationTokenSource = null)
        {
            if (await RaceTimeout(task, timeout, delayType, timeoutCheckTiming, taskCancellationTokenSource))
            {
                return (true, default);
            }
            return (false, task.GetAwaiter().GetResult());
        }

        public static async UniTask ContinueWith(this UniTask task, Action continuationFunction)
        {
            await task;
            continuationFunction();
        }

        public static async UniTask ContinueWith(this UniTask task, Func<UniTask> continuationFunction)
        {
            await task;
            await continuationFunction();
        }

        public static async UniTask<TR> ContinueWith<TR>(this UniTask task, Func<TR> continuationFunction)
        {
            await task;
            return continuationFunction();
        }

        public static async UniTask ContinueWith<T>(this UniTask<T> task, Action<T> continuationFunction)
        {
            continuationFunction(await task);
        }

        public static async UniTask<TR> ContinueWith<T, TR>(this UniTask<T> task, Func<T, TR> continuationFunction)
        {
            return continuationFunction(await task);
        }
    }
}
