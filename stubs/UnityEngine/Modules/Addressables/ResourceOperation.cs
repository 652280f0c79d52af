// The operation behind an AsyncOperationHandle: a plain stand-in written from this program's callers.
// An operation finishes on the main thread at the start of the next frame, as Addressables reports its
// results on a later frame; Completed handlers added afterwards are called on a later frame too.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    internal sealed class ResourceOperation
    {
        private readonly TaskCompletionSource<object> _task = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        private Action<ResourceOperation> _completed;
        private Action<ResourceOperation> _destroyed;

        public readonly string DebugName;
        public AsyncOperationStatus Status;
        public object Result;
        public Exception OperationException;
        public float PercentComplete;
        public int ReferenceCount = 1;
        public int Version;
        public DownloadStatus Download;

        public ResourceOperation(string debugName)
        {
            DebugName = debugName;
        }

        public bool IsDone { get { return Status != AsyncOperationStatus.None; } }
        public Task<object> Task { get { return _task.Task; } }

        // Finishes with a result on the next frame; a failure carries its exception and is logged as
        // Addressables logs it.
        public static ResourceOperation Finish(string debugName, object result, Exception error, bool autoRelease = false)
        {
            var op = new ResourceOperation(debugName);
            Defer(() => op.Complete(result, error, autoRelease));
            return op;
        }

        public void Complete(object result, Exception error, bool autoRelease = false)
        {
            Result = result;
            OperationException = error;
            PercentComplete = 1f;
            Download.IsDone = true;
            Status = error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            if (error != null) Debug.LogError($"{nameof(ResourceOperation)} failed: {DebugName}: {error.Message}");
            if (error == null) _task.TrySetResult(result);
            else _task.TrySetException(error);
            var handlers = _completed;
            _completed = null;
            handlers?.Invoke(this);
            if (autoRelease) Release();
        }

        public void AddCompleted(Action<ResourceOperation> handler)
        {
            if (handler == null) return;
            if (IsDone) Defer(() => handler(this));
            else _completed += handler;
        }

        public void RemoveCompleted(Action<ResourceOperation> handler) { _completed -= handler; }

        public void Release()
        {
            if (ReferenceCount <= 0) return;
            if (--ReferenceCount > 0) return;
            Version++;
            var handlers = _destroyed;
            _destroyed = null;
            handlers?.Invoke(this);
        }

        private static void Defer(Action action)
        {
            var context = PlayerLoopRunner.MainThreadContext;
            if (context != null) context.Post(_ => action(), null);
            else action();
        }
    }
}
