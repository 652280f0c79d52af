// Part of the Unity stand-in (written from this program's callers): MonoBehaviour.Invoke/InvokeRepeating
// and delayed actions, checked once a frame against the simulated clock.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class Timers
    {
        private sealed class Entry
        {
            public MonoBehaviour Owner;
            public string Name;
            public float At;
            public float Repeat;
            public Func<bool> When;
            public Action Then;
        }

        private static readonly List<Entry> Entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string name, float delay, float repeat)
        {
            lock (Entries) Entries.Add(new Entry { Owner = owner, Name = name, At = Time.time + Math.Max(0f, delay), Repeat = repeat });
        }

        internal static void Schedule(Func<bool> when, Action then)
        {
            lock (Entries) Entries.Add(new Entry { When = when, Then = then });
        }

        internal static void Cancel(MonoBehaviour owner, string name)
        {
            lock (Entries) Entries.RemoveAll(e => e.Owner == (object)owner && (name == null || e.Name == name));
        }

        internal static void Run()
        {
            Entry[] list;
            lock (Entries) list = Entries.ToArray();
            foreach (var e in list)
            {
                if (e.Then != null)
                {
                    if (!e.When()) continue;
                    lock (Entries) Entries.Remove(e);
                    e.Then();
                    continue;
                }
                if (e.Owner.IsDead)
                {
                    lock (Entries) Entries.Remove(e);
                    continue;
                }
                if (Time.time < e.At) continue;
                if (e.Repeat > 0f) e.At += e.Repeat;
                else lock (Entries) Entries.Remove(e);
                if (!LifeCycle.CallByName(e.Owner, e.Name, null)) Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Name + " couldn't be called.");
            }
        }
    }
}
