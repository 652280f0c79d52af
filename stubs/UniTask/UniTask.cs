// Stand-in for UniTask's UniTask: a plain, working stand-in written from this program's callers.
// A value wrapping a promise (none means already succeeded); it can be awaited any number of times.
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.CompilerServices;
using Cysharp.Threading.Tasks.Internal;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        internal readonly Promise Source;

        internal UniTask(Promise source)
        {
            Source = source;
        }

        public UniTaskStatus Status => Source?.Status ?? UniTaskStatus.Succeeded;

        public Awaiter GetAwaiter() => new Awaiter(this);

        // The task's outcome as a bool: true when it was canceled, instead of throwing.
        public UniTask<bool> SuppressCancellationThrow()
        {
            var status = Status;
            if (status == UniTaskStatus.Succeeded)
            {
                return new UniTask<bool>(false);
            }
            if (status == UniTaskStatus.Canceled)
            {
                return new UniTask<bool>(true);
            }
            var source = Source;
            var promise = new Promise<bool>();
            source.OnCompleted(() =>
            {
                if (source.Status == UniTaskStatus.Canceled)
                {
                    promise.TrySetResult(true);
                }
                else if (source.Status == UniTaskStatus.Faulted)
                {
                    promise.TrySetException(source.Error);
                }
                else
                {
                    promise.TrySetResult(false);
                }
            });
            return new UniTask<bool>(promise);
        }

        /// <summary>
        /// UniTask's own ToString writes "()" for a task with no source and puts parentheses around
        /// the status otherwise; this stub gives the bare status name, such as Succeeded.
        /// </summary>
        public override string ToString() => Status.ToString();

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask _task;

            public Awaiter(in UniTask task)
            {
                _task = task;
            }

            public bool IsCompleted => _task.Source == null || _task.Source.IsCompleted;

            public void GetResult()
            {
                _task.Source?.ThrowIfNotSucceeded();
            }

            public void OnCompleted(Action continuation)
            {
                if (_task.Source == null)
                {
                    continuation();
                }
                else
                {
                    _task.Source.OnCompleted(continuation);
                }
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                OnCompleted(continuation);
            }
        }
    }
}
