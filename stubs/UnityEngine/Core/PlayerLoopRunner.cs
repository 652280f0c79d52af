// The Unity stand-in's own player loop (no Unity counterpart; written for this program's host and tests):
// a host or test steps frames; each frame runs the life cycle, coroutines and the main-thread queue.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoopRunner
    {
        private static readonly MainThreadSynchronizationContext Context = new MainThreadSynchronizationContext();
        private static readonly List<Object> DestroyQueue = new List<Object>();

        public static float FrameDuration { get; set; } = 1f / 60f;
        public static bool QuitRequested { get; internal set; }
        public static int MainThreadId { get; private set; } = Thread.CurrentThread.ManagedThreadId;
        public static SynchronizationContext MainThreadContext { get { return Context; } }
        public static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == MainThreadId; } }

        public static event Action EarlyUpdate;
        public static event Action FixedUpdate;
        public static event Action Update;
        public static event Action LateUpdate;
        public static event Action EndOfFrame;

        public static void InstallMainThreadContext()
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        internal static void QueueDestroy(Object obj)
        {
            lock (DestroyQueue) DestroyQueue.Add(obj);
        }

        internal static void Schedule(Func<bool> when, Action then) { Timers.Schedule(when, then); }

        private static void Raise(Action handlers)
        {
            if (handlers == null) return;
            foreach (Action h in handlers.GetInvocationList())
            {
                try
                {
                    h();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public static void RunFrame()
        {
            InstallMainThreadContext();
            Time.Advance(FrameDuration);
            Context.Drain();
            Raise(EarlyUpdate);
            LifeCycle.RunStarts();
            LifeCycle.RunPhase(LifeCycle.Phase.Fixed);
            Coroutines.Run(LifeCycle.Phase.Fixed, false);
            Raise(FixedUpdate);
            LifeCycle.RunPhase(LifeCycle.Phase.Update);
            Timers.Run();
            Coroutines.Run(LifeCycle.Phase.Update, false);
            Raise(Update);
            Context.Drain();
            LifeCycle.RunPhase(LifeCycle.Phase.Late);
            Raise(LateUpdate);
            Coroutines.Run(LifeCycle.Phase.Late, true);
            Raise(EndOfFrame);
            List<Object> dying;
            lock (DestroyQueue)
            {
                dying = new List<Object>(DestroyQueue);
                DestroyQueue.Clear();
            }
            foreach (var o in dying) o.DestroyNow();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        public static bool RunUntil(Func<bool> done, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                RunFrame();
            }
            return done();
        }

        // Application.Quit: OnApplicationQuit for live behaviours, then the flag for the host.
        internal static void RequestQuit()
        {
            LifeCycle.Broadcast("quit", null);
            PlayerPrefs.Save();
            QuitRequested = true;
        }
    }
}
