// Stand-in for UniTask's SwitchToThreadPoolAwaitable: a plain stand-in written from this program's
// callers. The continuation always runs on a thread-pool thread.
using System.Runtime.CompilerServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public readonly struct SwitchToThreadPoolAwaitable
    {
        public Awaiter GetAwaiter() => default;

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;

            public void GetResult()
            {
            }

            public void OnCompleted(System.Action continuation)
            {
                ThreadPool.QueueUserWorkItem(state => ((System.Action)state)(), continuation);
            }

            public void UnsafeOnCompleted(System.Action continuation)
            {
                ThreadPool.UnsafeQueueUserWorkItem(state => ((System.Action)state)(), continuation);
            }
        }
    }
}
