// Stand-in for UnityEngine.Events.UnityEvent and its generic forms: a plain stand-in written from this
// program's callers. Listeners are called in the order they were added (an exception stops the call, as in
// Unity, where the event system logs it); there are no persistent (serialized) listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void AddDelegate(Delegate call)
        {
            if (call != null) _listeners.Add(call);
        }

        protected void RemoveDelegate(Delegate call)
        {
            int i = _listeners.IndexOf(call);
            if (i >= 0) _listeners.RemoveAt(i);
        }

        public void RemoveAllListeners() { _listeners.Clear(); }

        // A snapshot, so listeners added or removed while invoking take effect next time.
        protected Delegate[] Snapshot() { return _listeners.ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

        public void Invoke()
        {
            foreach (var d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
