// Stand-in for UniTask's ready-made tasks (CompletedTask, FromResult, FromException, FromCanceled,
// Create): a plain stand-in written from this program's callers.
using System;
using System.Threading;
using Cysharp.Threading.Tasks.Internal;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        public static readonly UniTask CompletedTask = new UniTask();

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        public static UniTask<T> FromException<T>(Exception exception)
        {
            var promise = new Promise<T>();
            promise.TrySetException(exception);
            return new UniTask<T>(promise);
        }

        public static UniTask FromCanceled(CancellationToken cancellationToken = default)
        {
            var promise = new Promise();
            promise.TrySetCanceled(cancellationToken);
            return new UniTask(promise);
        }

        public static UniTask<T> FromCanceled<T>(CancellationToken cancellationToken = default)
        {
            var promise = new Promise<T>();
            promise.TrySetCanceled(cancellationToken);
            return new UniTask<T>(promise);
        }

        public static UniTask Create(Func<UniTask> factory) => factory();

        public static UniTask<T> Create<T>(Func<UniTask<T>> factory) => factory();
    }
}
