// Stand-in for UniTask's thread switching (SwitchToMainThread, SwitchToThreadPool):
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
    }
}
