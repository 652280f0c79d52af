// Stands in for Supyrb Signals' Signal<T>: a plain stand-in written from this program's callers.
using System;

namespace Supyrb
{
    public class Signal<T> : ASignal
    {
        private T _arg1;

        public void AddListener(Action<T> listener, int order = 0)
        {
            AddListenerDelegate(listener, order);
        }

        public void RemoveListener(Action<T> listener)
        {
            RemoveListenerDelegate(listener);
        }

        // The program names the dispatching member after the arguments; the name changes nothing.
        public void Dispatch(T arg1, string caller, string file = null, int line = 0) => Dispatch(arg1);

        public void Dispatch(T arg1)
        {
            var outer1 = _arg1;
            RunDispatch(() => _arg1 = arg1, () => _arg1 = outer1);
        }

        protected override void Invoke(int index)
        {
            ((Action<T>)ListenerAt(index))(_arg1);
        }
    }
}
