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

        private ResourceOperation Valid
        {
            get
            {
                if (!IsValid()) throw new Exception("Attempting to use an invalid operation handle");
                return Operation;
            }
        }

        public bool IsValid() { return Operation != null && Operation.Version == _version && Operation.ReferenceCount > 0; }
        public string DebugName { get { return IsValid() ? Operation.DebugName : "InvalidHandle"; } }
        public AsyncOperationStatus Status { get { return Valid.Status; } }
        public object Result { get { return Valid.Result; } }
        public bool IsDone { get { return !IsValid() || Operation.IsDone; } }
        public float PercentComplete { get { return Valid.PercentComplete; } }
        public Exception OperationException { get { return Valid.OperationException; } }
        public Task<object> Task { get { return Valid.Task; } }

        public event Action<AsyncOperationHandle> Completed
        {
            add { Valid.AddCompleted(Wrap(value)); }
            remove { Valid.RemoveCompleted(Wrap(value)); }
        }

        public event Action<AsyncOperationHandle> Destroyed
        {
            add { Valid.AddDestroyed(Wrap(value)); }
            remove { Valid.RemoveDestroyed(Wrap(value)); }
        }

        private static Action<ResourceOperation> Wrap(Action<AsyncOperationHandle> handler)
        {
            return handler == null ? null : HandlerCache<AsyncOperationHandle>.Get(handler, op => handler(new AsyncOperationHandle(op)));
        }

        public DownloadStatus GetDownloadStatus() { return Valid.Download; }
        public object WaitForCompletion() { Valid.WaitForCompletion(); return Operation.Result; }
        public void Release() { if (IsValid()) Operation.Release(); }
        public AsyncOperationHandle<T> Convert<T>() { return new AsyncOperationHandle<T>(Operation); }

        object IEnumerator.Current { get { return Operation?.Result; } }
        bool IEnumerator.MoveNext() { return !IsDone; }
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle other) { return Operation == other.Operation && _version == other._version; }
        public override bool Equals(object obj) { return obj is AsyncOperationHandle h && Equals(h); }
        public override int GetHashCode() { return Operation == null ? 0 : Operation.GetHashCode() * 17 + _version; }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        internal readonly ResourceOperation Operation;
        private readonly int _version;

        internal AsyncOperationHandle(ResourceOperation operation)
        {
            Operation = operation;
            _version = operation?.Version ?? 0;
        }

        private ResourceOperation Valid
        {
            get
            {
                if (!IsValid()) throw new Exception("Attempting to use an invalid operation handle");
                return Operation;
            }
        }

        public bool IsValid() { return Operation != null && Operation.Version == _version && Operation.ReferenceCount > 0; }
        public string DebugName { get { return IsValid() ? Operation.DebugName : "InvalidHandle"; } }
        public AsyncOperationStatus Status { get { return Valid.Status; } }
        public TObject Result { get { return Valid.Result is TObject t ? t : default; } }
        public bool IsDone { get { return !IsValid() || Operation.IsDone; } }
        public float PercentComplete { get { return Valid.PercentComplete; } }
        public Exception OperationException { get { return Valid.OperationException; } }

        public Task<TObject> Task
        {
            get { return Valid.Task.ContinueWith(t => t.Result is TObject r ? r : default, TaskContinuationOptions.ExecuteSynchronously); }
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { Valid.AddCompleted(Wrap(value)); }
            remove { Valid.RemoveCompleted(Wrap(value)); }
        }

        public event Action<AsyncOperationHandle> CompletedTypeless
        {
            add { Valid.AddCompleted(value == null ? null : HandlerCache<AsyncOperationHandle>.Get(value, op => value(new AsyncOperationHandle(op)))); }
            remove { Valid.RemoveCompleted(value == null ? null : HandlerCache<AsyncOperationHandle>.Get(value, null)); }
        }

        public event Action<AsyncOperationHandle> Destroyed
        {
            add { Valid.AddDestroyed(value == null ? null : HandlerCache<AsyncOperationHandle>.Get(value, op => value(new AsyncOperationHandle(op)))); }
            remove { Valid.RemoveDestroyed(value == null ? null : HandlerCache<AsyncOperationHandle>.Get(value, null)); }
        }

        private static Action<ResourceOperation> Wrap(Action<AsyncOperationHandle<TObject>> handler)
        {
            return handler == null ? null : HandlerCache<AsyncOperationHandle<TObject>>.Get(handler, op => handler(new AsyncOperationHandle<TObject>(op)));
        }

        public DownloadStatus GetDownloadStatus() { return Valid.Download; }
        public TObject WaitForCompletion() { Valid.WaitForCompletion(); return Result; }
        public void Release() { if (IsValid()) Operation.Release(); }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
        {
            return new AsyncOperationHandle(handle.Operation);
        }

        object IEnumerator.Current { get { return Operation?.Result; } }
        bool IEnumerator.MoveNext() { return !IsDone; }
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle<TObject> other) { return Operation == other.Operation && _version == other._version; }
        public override bool Equals(object obj) { return obj is AsyncOperationHandle<TObject> h && Equals(h); }
        public override int GetHashCode() { return Operation == null ? 0 : Operation.GetHashCode() * 17 + _version; }
    }

    // Keeps the wrapper made for a handler so that removing the same handler removes its wrapper.
    internal static class HandlerCache<THandle>
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Action<THandle>, Action<ResourceOperation>> Wrappers =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Action<THandle>, Action<ResourceOperation>>();

        public static Action<ResourceOperation> Get(Action<THandle> handler, Action<ResourceOperation> wrapper)
        {
            if (Wrappers.TryGetValue(handler, out var existing)) return existing;
            if (wrapper == null) return null;
            Wrappers.Add(handler, wrapper);
            return wrapper;
        }
    }
}
