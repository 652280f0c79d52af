// Stand-in for UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle: a plain stand-in written
// from this program's callers. A handle is valid until its operation is released.
using System;
using System.Collections;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle : IEnumerator, IEquatable<AsyncOperationHandle>
    {
        internal readonly ResourceOperation Operation;
        private readonly int _version;

        internal AsyncOperationHandle(ResourceOperation operation)
        {
            Operation = operation;
            _version = operation?.Version ?? 0;
        }

        internal ResourceOperation Valid
        {
            get
            {
                if (!IsValid()) throw new Exception("Attempting to use an invalid operation handle");
                return Operation;
            }
        }

        public bool IsValid() { return Operation != null && Operation.Version == _version && Operation.ReferenceCount > 0; }
        public AsyncOperationStatus Status { get { return Valid.Status; } }
        public bool IsDone { get { return !IsValid() || Operation.IsDone; } }
        public float PercentComplete { get { return Valid.PercentComplete; } }
        public Exception OperationException { get { return Valid.OperationException; } }
        public Task<object> Task { get { return Valid.Task; } }

        public event Action<AsyncOperationHandle> Completed
        {
            add { Valid.AddCompleted(Wrap(value)); }
            remove { Valid.RemoveCompleted(Wrap(value)); }
        }

        private static Action<ResourceOperation> Wrap(Action<AsyncOperationHandle> handler)
        {
            return handler == null ? null : HandlerCache<AsyncOperationHandle>.Get(handler, op => handler(new AsyncOperationHandle(op)));
        }

        public AsyncOperationHandle<T> Convert<T>() { return new AsyncOperationHandle<T>(Operation); }

        object IEnumerator.Current { get { return Operation?.Result; } }
        bool IEnumerator.MoveNext() { return !IsDone; }
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle other) { return Operation == other.Operation && _version == other._version; }
        public override bool Equals(object obj) { return obj is AsyncOperationHandle h && Equals(h); }
        public override int GetHashCode() { return Operation == null ? 0 : Operation.GetHashCode() * 17 + _version; }
    }

    // The typed handle is the typeless one with its result cast to TObject.
    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        private readonly AsyncOperationHandle _handle;

        internal AsyncOperationHandle(ResourceOperation operation)
        {
            _handle = new AsyncOperationHandle(operation);
        }

        internal ResourceOperation Operation { get { return _handle.Operation; } }
        public bool IsValid() { return _handle.IsValid(); }
        public AsyncOperationStatus Status { get { return _handle.Status; } }
        public TObject Result { get { return _handle.Valid.Result is TObject t ? t : default; } }
        public bool IsDone { get { return _handle.IsDone; } }
        public Exception OperationException { get { return _handle.OperationException; } }

        public Task<TObject> Task
        {
            get { return _handle.Task.ContinueWith(t => t.Result is TObject r ? r : default, TaskContinuationOptions.ExecuteSynchronously); }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
        {
            return handle._handle;
        }

        object IEnumerator.Current { get { return Operation?.Result; } }
        bool IEnumerator.MoveNext() { return !IsDone; }
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle<TObject> other) { return _handle.Equals(other._handle); }
        public override bool Equals(object obj) { return obj is AsyncOperationHandle<TObject> h && Equals(h); }
        public override int GetHashCode() { return _handle.GetHashCode(); }
    }

    // Keeps the wrapper made for a handler so that removing the same handler removes its wrapper.
    internal static class HandlerCache<THandle>
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Action<THandle>, Action<ResourceOperation>> Wrappers =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Action<THandle>, Action<ResourceOperation>>();

        public static Action<ResourceOperation> Get(Action<THandle> handler, Action<ResourceOperation> wrapper)
        {
            // Wrappers are found by delegate reference, so a removal only matches when it passes
            // the same delegate instance that was added. Addressables matches equal delegates
            // instead.
            if (Wrappers.TryGetValue(handler, out var existing)) return existing;
            if (wrapper == null) return null;
            Wrappers.Add(handler, wrapper);
            return wrapper;
        }
    }
}
