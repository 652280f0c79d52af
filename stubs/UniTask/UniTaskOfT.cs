// Stand-in for UniTask's UniTask<T>: a plain, working stand-in written from this program's callers.
// Holds either a ready value or a promise of one; it can be awaited any number of times.
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.CompilerServices;
using Cysharp.Threading.Tasks.Internal;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Promise<T> Source;
        private readonly T _result;

        public UniTask(T result)
        {
            Source = null;
            _result = result;
        }

        internal UniTask(Promise<T> source)
        {
            Source = source;
            _result = default;
        }

        public UniTaskStatus Status => Source?.Status ?? UniTaskStatus.Succeeded;

        public Awaiter GetAwaiter() => new Awaiter(this);

        public static implicit operator UniTask(UniTask<T> task)
        {
            return new UniTask(task.Source);
        }

        public override string ToString()
        {
            return Source == null ? _result?.ToString() : "(" + Source.Status + ")";
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> _task;

            public Awaiter(in UniTask<T> task)
            {
                _task = task;
            }

            public bool IsCompleted => _task.Source == null || _task.Source.IsCompleted;

            public T GetResult()
            {
                return _task.Source == null ? _task._result : _task.Source.GetResult();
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
