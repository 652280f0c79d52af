// Stand-in for UniTask's player-loop runners: a plain stand-in written from this program's callers.
// Waits are polled once per frame on the Unity stand-in's PlayerLoopRunner event that matches their
// PlayerLoopTiming; a wait added while its event is being raised is first polled on the next frame.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks.Internal
{
    internal static class LoopScheduler
    {
        private const int EarlyUpdateSlot = 0;
        private const int FixedUpdateSlot = 1;
        private const int UpdateSlot = 2;
        private const int LateUpdateSlot = 3;
        private const int EndOfFrameSlot = 4;

        private static readonly ItemQueue[] Queues =
        {
            new ItemQueue(), new ItemQueue(), new ItemQueue(), new ItemQueue(), new ItemQueue()
        };

        static LoopScheduler()
        {
            PlayerLoopRunner.EarlyUpdate += Queues[EarlyUpdateSlot].Run;
            PlayerLoopRunner.FixedUpdate += Queues[FixedUpdateSlot].Run;
            PlayerLoopRunner.Update += Queues[UpdateSlot].Run;
            PlayerLoopRunner.LateUpdate += Queues[LateUpdateSlot].Run;
            PlayerLoopRunner.EndOfFrame += Queues[EndOfFrameSlot].Run;
        }

        /// <summary>
        /// Folds the sixteen timings into five slots: Initialization and TimeUpdate run with
        /// EarlyUpdate, and PreUpdate and LastUpdate run with Update. UniTask instead gives each
        /// timing its own step in the player loop.
        /// </summary>
        private static int Slot(PlayerLoopTiming timing)
        {
            switch (timing)
            {
                case PlayerLoopTiming.Initialization:
                case PlayerLoopTiming.LastInitialization:
                case PlayerLoopTiming.EarlyUpdate:
                case PlayerLoopTiming.LastEarlyUpdate:
                case PlayerLoopTiming.TimeUpdate:
                case PlayerLoopTiming.LastTimeUpdate:
                    return EarlyUpdateSlot;
                case PlayerLoopTiming.FixedUpdate:
                case PlayerLoopTiming.LastFixedUpdate:
                    return FixedUpdateSlot;
                case PlayerLoopTiming.PreLateUpdate:
                case PlayerLoopTiming.LastPreLateUpdate:
                    return LateUpdateSlot;
                case PlayerLoopTiming.PostLateUpdate:
                case PlayerLoopTiming.LastPostLateUpdate:
                    return EndOfFrameSlot;
                default:
                    return UpdateSlot;
            }
        }

        // Calls step once per frame at the given timing until it returns false.
        public static void Add(PlayerLoopTiming timing, Func<bool> step)
        {
            Queues[Slot(timing)].Add(step);
        }

        // Completes promise when isDone() turns true (onDone then sets the result; by default
        // TrySetResult()). The token is checked every frame, or at once when cancelImmediately.
        public static void Wait(Promise promise, PlayerLoopTiming timing, Func<bool> isDone, Action onDone,
            CancellationToken cancellationToken, bool cancelImmediately, Action onCanceled = null)
        {
            var registration = default(CancellationTokenRegistration);
            if (cancelImmediately && cancellationToken.CanBeCanceled)
            {
                registration = cancellationToken.Register(() =>
                {
                    if (promise.TrySetCanceled(cancellationToken))
                    {
                        onCanceled?.Invoke();
                    }
                });
            }
            Add(timing, () =>
            {
                if (promise.IsCompleted)
                {
                    return false;
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    registration.Dispose();
                    if (promise.TrySetCanceled(cancellationToken))
                    {
                        onCanceled?.Invoke();
                    }
                    return false;
                }
                try
                {
                    if (!isDone())
                    {
                        return true;
                    }
                    registration.Dispose();
                    if (onDone != null)
                    {
                        onDone();
                    }
                    else
                    {
                        promise.TrySetResult();
                    }
                }
                catch (Exception e)
                {
                    registration.Dispose();
                    promise.TrySetException(e);
                }
                return false;
            });
        }

        private sealed class ItemQueue
        {
            private readonly object _gate = new object();
            private List<Func<bool>> _items = new List<Func<bool>>();

            public void Add(Func<bool> step)
            {
                lock (_gate)
                {
                    _items.Add(step);
                }
            }

            public void Run()
            {
                List<Func<bool>> batch;
                lock (_gate)
                {
                    if (_items.Count == 0)
                    {
                        return;
                    }
                    batch = _items;
                    _items = new List<Func<bool>>();
                }
                var survivors = new List<Func<bool>>(batch.Count);
                foreach (var step in batch)
                {
                    bool keep;
                    try
                    {
                        keep = step();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        keep = false;
                    }
                    if (keep)
                    {
                        survivors.Add(step);
                    }
                }
                lock (_gate)
                {
                    survivors.AddRange(_items);
                    _items = survivors;
                }
            }
        }
    }
}
