// Stands in for Supyrb Signals' Signal: a plain stand-in written from this program's callers.
using System;

namespace Supyrb
{
    public class Signal : ASignal
    {
        public void AddListener(Action listener, int order = 0)
        {
            AddListenerDelegate(listener, order);
        }

        public void RemoveListener(Action listener)
        {
            RemoveListenerDelegate(listener);
        }

        // The program names the dispatching member after the arguments; the name changes nothing.
        public void Dispatch(string caller) => Dispatch();

        public void Dispatch()
        {
            RunDispatch(() => { }, () => { });
        }

        protected override void Invoke(int index)
        {
            ((Action)ListenerAt(index))();
        }
    }
}
