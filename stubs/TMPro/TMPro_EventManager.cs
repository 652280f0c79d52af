// Stand-in for TMPro.TMPro_EventManager and FastAction: a plain stand-in written from this program's callers.
// TEXT_CHANGED_EVENT is raised with the text object each time a text object regenerates its text.
using System;
using System.Collections.Generic;

namespace TMPro
{
    public class FastAction<A>
    {
        private readonly List<Action<A>> _delegates = new List<Action<A>>();

        public void Add(Action<A> rhs)
        {
            if (!_delegates.Contains(rhs)) _delegates.Add(rhs);
        }

        public void Remove(Action<A> rhs)
        {
            _delegates.Remove(rhs);
        }

        public void Call(A a)
        {
            foreach (var d in _delegates.ToArray()) d(a);
        }
    }

    public static class TMPro_EventManager
    {
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();

        public static void ON_TEXT_CHANGED(UnityEngine.Object obj) { TEXT_CHANGED_EVENT.Call(obj); }
    }
}
