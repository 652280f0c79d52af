// Stand-in for UniTask's frame-based waits (Yield, NextFrame, DelayFrame, Delay, WaitUntil, WaitWhile,
// WaitForEndOfFrame, WaitForFixedUpdate): a plain stand-in written from this program's callers. Each
// wait is polled on the Unity stand-in's player loop at its timing and resumes there (main thread).
using System;
using System.Diagnostics;
using System.Threading;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        private static UniTask PollUntil(PlayerLoopTiming timing, Func<bool> isDone, CancellationToken cancellationToken,
            bool cancelImmediately)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return FromCanceled(cancellationToken);
            }
            var promise = new Promise();
            LoopScheduler.Wait(promise, timing, isDone, null, cancellationToken, cancelImmediately);
            return new UniTask(promise);
        }

        // True from the first poll that happens in a later frame than the call.
        private static Func<bool> LaterFrame()
        {
            var start = Time.frameCount;
            return () => Time.frameCount != start;
        }

        public static UniTask Yield() => Yield(PlayerLoopTiming.Update, CancellationToken.None);

        public static UniTask Yield(PlayerLoopTiming timing) => Yield(timing, CancellationToken.None);

        public static UniTask Yield(CancellationToken cancellationToken, bool cancelImmediately = false)
        {
            return Yield(PlayerLoopTiming.Update, cancellationToken, cancelImmediately);
        }

        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken, bool cancelImmediately = false)
        {
            return PollUntil(timing, () => true, cancellationToken, cancelImmediately);
        }

        public static UniTask NextFrame() => NextFrame(PlayerLoopTiming.Update, CancellationToken.None);

        public static UniTask NextFrame(CancellationToken cancellationToken, bool cancelImmediately = false)
        {
            return NextFrame(PlayerLoopTiming.Update, cancellationToken, cancelImmediately);
        }

        public static UniTask NextFrame(PlayerLoopTiming timing, CancellationToken cancellationToken, bool cancelImmediately = false)
        {
            return PollUntil(timing, LaterFrame(), cancellationToken, cancelImmediately);
        }

        public static UniTask WaitForEndOfFrame(CancellationToken cancellationToken = default)
        {
            return Yield(PlayerLoopTiming.LastPostLateUpdate, cancellationToken);
        }

        public static UniTask WaitForEndOfFrame(MonoBehaviour coroutineRunner, CancellationToken cancellationToken = default)
        {
            // Ignores coroutineRunner and just yields at LastPostLateUpdate, unlike UniTask, which
            // starts a coroutine on it that resumes at Unity's end of frame.
            return Yield(PlayerLoopTiming.LastPostLateUpdate, cancellationToken);
        }

        public static UniTask WaitForFixedUpdate(CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            return Yield(PlayerLoopTiming.FixedUpdate, cancellationToken, cancelImmediately);
        }

        // Completes after delayFrameCount frames (counted on the polls of later frames).
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            if (delayFrameCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(delayFrameCount), "Delay does not allow a negative frame count.");
            }
            var lastFrame = Time.frameCount;
            var passed = 0;
            return PollUntil(delayTiming, () =>
            {
                var frame = Time.frameCount;
                if (frame != lastFrame)
                {
                    lastFrame = frame;
                    passed++;
                }
                return passed >= delayFrameCount;
            }, cancellationToken, cancelImmediately);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default,
            bool cancelImmediately = false)
        {
            return Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken, cancelImmediately);
        }

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default,
            bool cancelImmediately = false)
        {
            var delayType = ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime;
            return Delay(delayTimeSpan, delayType, delayTiming, cancellationToken, cancelImmediately);
        }

        // Scaled game time at the given timing.
        public static UniTask Delay(TimeSpan delayTimeSpan, PlayerLoopTiming delayTiming,
            CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            return Delay(delayTimeSpan, DelayType.DeltaTime, delayTiming, cancellationToken, cancelImmediately);
        }

        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default,
            bool cancelImmediately = false)
        {
            if (delayTimeSpan < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(delayTimeSpan), "Delay does not allow a negative delay.");
            }
            if (delayType == DelayType.Realtime)
            {
                var watch = Stopwatch.StartNew();
                return PollUntil(delayTiming, () => watch.Elapsed >= delayTimeSpan, cancellationToken, cancelImmediately);
            }
            var seconds = (float)delayTimeSpan.TotalSeconds;
            var startFrame = Time.frameCount;
            var elapsed = 0f;
            return PollUntil(delayTiming, () =>
            {
                if (Time.frameCount == startFrame)
                {
                    return seconds <= 0f;
                }
                elapsed += delayType == DelayType.UnscaledDeltaTime ? Time.unscaledDeltaTime : Time.deltaTime;
                return elapsed >= seconds;
            }, cancellationToken, cancelImmediately);
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            return PollUntil(timing, predicate, cancellationToken, cancelImmediately);
        }

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            return PollUntil(timing, () => !predicate(), cancellationToken, cancelImmediately);
        }
    }
}
