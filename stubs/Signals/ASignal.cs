// Stands in for Supyrb Signals' signal base class: a plain stand-in written from this program's
// callers. Listeners are kept sorted by order (stable for equal orders). A dispatch walks them by
// index, and adding or removing listeners while it runs shifts that index, so every listener still
// present is called once. Consume ends the dispatch. An exception from a listener ends the dispatch and reaches the caller of Dispatch.
using System;
using System.Collections.Generic;

namespace Supyrb
{
    public abstract class ASignal : ISignal
    {
        private readonly List<Delegate> _listeners = new List<Delegate>();
        private readonly List<int> _orders = new List<int>();
        private int _currentIndex = -1;
        private bool _consumed;
        private int _depth;

        private bool InDispatch => _depth > 0;

        protected Delegate ListenerAt(int index) => _listeners[index];

        /// <summary>Calls the listener at index with the arguments of the running dispatch.</summary>
        protected abstract void Invoke(int index);

        protected bool AddListenerDelegate(Delegate listener, int order)
        {
            if (listener == null || _listeners.Contains(listener))
            {
                return false;
            }
            var index = _orders.Count;
            while (index > 0 && _orders[index - 1] > order)
            {
                index--;
            }
            _listeners.Insert(index, listener);
            _orders.Insert(index, order);
            if (InDispatch && index <= _currentIndex)
            {
                _currentIndex++;
            }
            return true;
        }

        protected bool RemoveListenerDelegate(Delegate listener)
        {
            var index = listener == null ? -1 : _listeners.IndexOf(listener);
            if (index < 0)
            {
                return false;
            }
            _listeners.RemoveAt(index);
            _orders.RemoveAt(index);
            if (InDispatch && index <= _currentIndex)
            {
                _currentIndex--;
            }
            return true;
        }

        /// <summary>Runs one dispatch; the caller has stored the arguments Invoke uses.</summary>
        protected void RunDispatch(Action storeArguments, Action restoreArguments)
        {
            var outerIndex = _currentIndex;
            var outerConsumed = _consumed;
            var nested = _depth > 0;
            storeArguments();
            _currentIndex = 0;
            _consumed = false;
            RunListeners();
            if (nested)
            {
                // A dispatch from inside a listener: the outer dispatch goes on where it was.
                restoreArguments();
                _currentIndex = outerIndex;
                _consumed = outerConsumed;
            }
        }

        private void RunListeners()
        {
            _depth++;
            try
            {
                while (!_consumed && _currentIndex >= 0 && _currentIndex < _listeners.Count)
                {
                    Invoke(_currentIndex);
                    _currentIndex++;
                }
            }
            finally
            {
                _depth--;
            }
        }

        /// <summary>Ends the running dispatch: the listeners after the current one are not called.</summary>
        public void Consume()
        {
            if (_depth > 0)
            {
                _consumed = true;
            }
        }
    }
}
