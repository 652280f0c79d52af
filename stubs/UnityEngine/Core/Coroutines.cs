// Part of the Unity stand-in (written from this program's callers): runs coroutines. A coroutine runs
// at once to its first yield; nested IEnumerators run inside it; wait values are checked every frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class Coroutines
    {
        private static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine(owner, routine, methodName);
            lock (Running) Running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            lock (Running)
            {
                foreach (var co in Running.Where(c => c.Owner == (object)owner && match(c)).ToList())
                {
                    co.Done = true;
                    Running.Remove(co);
                }
            }
        }

        private static void Step(Coroutine co)
        {
            co.LastStepFrame = Time.frameCount;
            co.Waiting = null;
            while (!co.Done)
            {
                if (co.Owner.IsDead)
                {
                    Finish(co);
                    return;
                }
                var top = co.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.Owner);
                    Finish(co);
                    return;
                }
                if (co.Done) return;
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                var value = top.Current;
                if (value is IEnumerator nested && !(value is CustomYieldInstruction))
                {
                    co.Stack.Push(nested);
                    continue;
                }
                co.Waiting = value;
                if (value is WaitForSeconds w) co.ResumeAt = Time.time + w.Seconds;
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.Done = true;
            lock (Running) Running.Remove(co);
        }

        private static bool Ready(Coroutine co, LifeCycle.Phase phase, bool endOfFrame)
        {
            var w = co.Waiting;
            if (endOfFrame) return w is WaitForEndOfFrame;
            if (w is WaitForEndOfFrame) return false;
            if (w is WaitForFixedUpdate) return phase == LifeCycle.Phase.Fixed && Time.frameCount > co.LastStepFrame;
            if (phase != LifeCycle.Phase.Update) return false;
            switch (w)
            {
                case WaitForSeconds _: return Time.time >= co.ResumeAt;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.Done;
                default: return Time.frameCount > co.LastStepFrame;
            }
        }

        // Resumes the coroutines whose wait is over in this phase of the frame.
        internal static void Run(LifeCycle.Phase phase, bool endOfFrame)
        {
            Coroutine[] list;
            lock (Running) list = Running.ToArray();
            foreach (var co in list)
            {
                if (co.Done) continue;
                bool ready;
                try
                {
                    ready = Ready(co, phase, endOfFrame);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.Owner);
                    Finish(co);
                    continue;
                }
                if (ready) Step(co);
            }
        }
    }
}
