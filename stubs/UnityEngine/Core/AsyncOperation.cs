// Stand-in for UnityEngine.AsyncOperation: a plain stand-in written from this program's callers.
// Subclasses finish it with SetDone(), which raises completed (at once for late subscribers too).
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> _completed;
        private float _progress;

        public bool isDone { get; private set; }
        public float progress { get { return isDone ? 1f : _progress; } protected internal set { _progress = value; } }

        protected internal void SetDone()
        {
            if (isDone) return;
            isDone = true;
            var handlers = _completed;
            _completed = null;
            handlers?.Invoke(this);
        }
    }
}
