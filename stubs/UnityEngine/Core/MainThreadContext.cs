// Part of the Unity stand-in (written from this program's callers): the main thread's
// SynchronizationContext. Posted callbacks wait in a queue that PlayerLoopRunner drains each frame.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class MainThreadSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) { _queue.Enqueue((d, state)); }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (PlayerLoopRunner.IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
                if (error != null) throw error;
            }
        }

        public override SynchronizationContext CreateCopy() { return this; }

        // Runs what is queued, including what those callbacks queue, up to a bound.
        internal void Drain()
        {
            for (int n = 0; n < 100000 && _queue.TryDequeue(out var item); n++)
            {
                try
                {
                    item.Item1(item.Item2);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
