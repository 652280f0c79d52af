// Stands in for Supyrb Signals' Signal<T1, T2, T3>: a plain stand-in written from this program's callers.
using System;

namespace Supyrb
{
    public class Signal<T1, T2, T3> : ASignal
    {
        private T1 _arg1;
        private T2 _arg2;
        private T3 _arg3;

        public void AddListener(Action<T1, T2, T3> listener, int order = 0)
        {
            AddListenerDelegate(listener, order);
        }

        public void RemoveListener(Action<T1, T2, T3> listener)
        {
            RemoveListenerDelegate(listener);
        }

        public void Dispatch(T1 arg1, T2 arg2, T3 arg3)
        {
            var outer1 = _arg1;
            var outer2 = _arg2;
            var outer3 = _arg3;
            RunDispatch(() => { _arg1 = arg1; _arg2 = arg2; _arg3 = arg3; },
                () => { _arg1 = outer1; _arg2 = outer2; _arg3 = outer3; });
        }

        protected override void Invoke(int index)
        {
            ((Action<T1, T2, T3>)ListenerAt(index))(_arg1, _arg2, _arg3);
        }
    }
}
