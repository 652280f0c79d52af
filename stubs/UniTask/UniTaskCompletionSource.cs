// Stand-in for UniTask's UniTaskCompletionSource: a plain, working stand-in written from this
// program's callers. Its Task may be awaited any number of times.
using System;
using System.Threading;
using Cysharp.Threading.Tasks.Internal;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        private readonly Promise _promise = new Promise();

        public UniTask Task => new UniTask(_promise);

        public bool TrySetResult() => _promise.TrySetResult();

        public bool TrySetCanceled(CancellationToken cancellationToken = default) => _promise.TrySetCanceled(cancellationToken);

        // Copies the outcome of a finished promise onto another one (result made by getResult).
        internal static void Forward<T>(Promise source, Promise<T> target, Func<T> getResult)
        {
            switch (source.Status)
            {
                case UniTaskStatus.Succeeded:
                    target.TrySetResult(getResult());
                    break;
                case UniTaskStatus.Pending:
                    source.OnCompleted(() => Forward(source, target, getResult));
                    break;
                default:
                    target.TrySetException(source.Error);
                    break;
            }
        }

        internal static void Forward<T>(UniTask<T> task, Promise<T> target)
        {
            var awaiter = task.GetAwaiter();
            awaiter.OnCompleted(() =>
            {
                try
                {
                    target.TrySetResult(awaiter.GetResult());
                }
                catch (Exception e)
                {
                    target.TrySetException(e);
                }
            });
        }
    }
}
