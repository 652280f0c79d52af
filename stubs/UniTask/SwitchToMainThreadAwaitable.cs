// Stand-in for UniTask's SwitchToMainThreadAwaitable: a plain stand-in written from this program's
// callers. Off the main thread, the continuation is posted to PlayerLoopRunner.MainThreadContext.
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly struct SwitchToMainThreadAwaitable
    {
        private readonly CancellationToken _cancellationToken;

        public SwitchToMainThreadAwaitable(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
        }

        public Awaiter GetAwaiter() => new Awaiter(_cancellationToken);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly CancellationToken _cancellationToken;

            public Awaiter(CancellationToken cancellationToken)
            {
                _cancellationToken = cancellationToken;
            }

            public bool IsCompleted => PlayerLoopRunner.IsMainThread;

            public void GetResult()
            {
                _cancellationToken.ThrowIfCancellationRequested();
            }

            public void OnCompleted(System.Action continuation)
            {
                // Posts to MainThreadContext with no timing, unlike UniTask, which queues the
                // continuation on its player loop at a PlayerLoopTiming, Update by default.
                PlayerLoopRunner.MainThreadContext.Post(state => ((System.Action)state)(), continuation);
            }

            public void UnsafeOnCompleted(System.Action continuation)
            {
                OnCompleted(continuation);
            }
        }
    }
}
