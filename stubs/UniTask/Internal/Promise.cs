// Stand-in for UniTask's task sources: a plain promise written from this program's callers.
// Continuations run synchronously on the thread that completes the promise (as in the library),
// never through Task's scheduler, so completions raised by the player loop resume on the main thread.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Cysharp.Threading.Tasks.Internal
{
    /// <summary>
    /// This promise is never reset or pooled, so its status and result stay readable after an
    /// await. UniTask's pooled sources differ: they are returned for reuse once an await reads
    /// their result.
    /// </summary>
    internal class Promise
    {
        private readonly object _gate = new object();
        private UniTaskStatus _status = UniTaskStatus.Pending;
        private ExceptionDispatchInfo _error;
        private Action _continuation;
        private List<Action> _moreContinuations;

        public UniTaskStatus Status => _status;

        public bool IsCompleted => _status != UniTaskStatus.Pending;

        public bool TrySetResult()
        {
            return Complete(UniTaskStatus.Succeeded, null);
        }

        public bool TrySetException(Exception exception)
        {
            if (exception is OperationCanceledException oce)
            {
                return Complete(UniTaskStatus.Canceled, ExceptionDispatchInfo.Capture(oce));
            }
            return Complete(UniTaskStatus.Faulted, ExceptionDispatchInfo.Capture(exception));
        }

        public bool TrySetCanceled(CancellationToken token = default)
        {
            return Complete(UniTaskStatus.Canceled, ExceptionDispatchInfo.Capture(new OperationCanceledException(token)));
        }

        protected bool Complete(UniTaskStatus status, ExceptionDispatchInfo error, Action storeResult = null)
        {
            Action first;
            List<Action> more;
            lock (_gate)
            {
                if (_status != UniTaskStatus.Pending)
                {
                    return false;
                }
                storeResult?.Invoke();
                _error = error;
                _status = status;
                first = _continuation;
                more = _moreContinuations;
                _continuation = null;
                _moreContinuations = null;
            }
            Run(first);
            if (more != null)
            {
                foreach (var action in more)
                {
                    Run(action);
                }
            }
            return true;
        }

        private static void Run(Action action)
        {
            if (action == null)
            {
                return;
            }
            try
            {
                action();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        // Registers a continuation; if the promise is already complete it runs at once.
        public void OnCompleted(Action continuation)
        {
            // Keeps any number of continuations while pending, unlike the core behind UniTask's
            // pooled sources, which throws when a second continuation is registered.
            lock (_gate)
            {
                if (_status == UniTaskStatus.Pending)
                {
                    if (_continuation == null)
                    {
                        _continuation = continuation;
                    }
                    else
                    {
                        (_moreContinuations ??= new List<Action>()).Add(continuation);
                    }
                    return;
                }
            }
            continuation();
        }

        // Throws the stored exception (or OperationCanceledException) as await does.
        public void ThrowIfNotSucceeded()
        {
            switch (_status)
            {
                case UniTaskStatus.Succeeded:
                    return;
                case UniTaskStatus.Pending:
                    throw new InvalidOperationException("The task has not completed yet.");
                default:
                    _error.Throw();
                    return;
            }
        }

        public Exception Error => _error?.SourceException;
    }

    internal sealed class Promise<T> : Promise
    {
        private T _result;

        public bool TrySetResult(T result)
        {
            return Complete(UniTaskStatus.Succeeded, null, () => _result = result);
        }

        public T GetResult()
        {
            ThrowIfNotSucceeded();
            return _result;
        }
    }
}
