// Stand-in for UniTask's thread switching (SwitchToMainThread, SwitchToThreadPool, RunOnThreadPool):
// a plain stand-in written from this program's callers. The main thread is the Unity stand-in's:
// continuations are posted to PlayerLoopRunner.MainThreadContext and run at its next pump.
using System;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        public static SwitchToMainThreadAwaitable SwitchToMainThread(CancellationToken cancellationToken = default)
        {
            return new SwitchToMainThreadAwaitable(cancellationToken);
        }

        public static SwitchToMainThreadAwaitable SwitchToMainThread(PlayerLoopTiming timing, CancellationToken cancellationToken = default)
        {
            return new SwitchToMainThreadAwaitable(cancellationToken);
        }

        public static SwitchToThreadPoolAwaitable SwitchToThreadPool() => default;

        public static async UniTask RunOnThreadPool(System.Action action, bool configureAwait = true,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await SwitchToThreadPool();
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                action();
            }
            finally
            {
                if (configureAwait)
                {
                    await SwitchToMainThread();
                }
            }
        }

        public static async UniTask<T> RunOnThreadPool<T>(Func<T> func, bool configureAwait = true,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await SwitchToThreadPool();
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                return func();
            }
            finally
            {
                if (configureAwait)
                {
                    await SwitchToMainThread();
                }
            }
        }

        public static async UniTask RunOnThreadPool(Func<UniTask> func, bool configureAwait = true,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await SwitchToThreadPool();
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                await func();
            }
            finally
            {
                if (configureAwait)
                {
                    await SwitchToMainThread();
                }
            }
        }
    }
}
