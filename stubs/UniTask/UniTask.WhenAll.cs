// Stand-in for UniTask's WhenAll: a plain stand-in written from this program's callers. The result
// completes when every task has succeeded; the first failure or cancellation completes it at once.
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks.Internal;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {

        public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks)
        {
            var results = new T[tasks.Length];
            if (tasks.Length == 0)
            {
                return new UniTask<T[]>(results);
            }
            var promise = new Promise<T[]>();
            var remaining = tasks.Length;
            for (var i = 0; i < tasks.Length; i++)
            {
                var index = i;
                var awaiter = tasks[i].GetAwaiter();
                awaiter.OnCompleted(() =>
                {
                    try
                    {
                        results[index] = awaiter.GetResult();
                    }
                    catch (Exception e)
                    {
                        promise.TrySetException(e);
                        return;
                    }
                    if (System.Threading.Interlocked.Decrement(ref remaining) == 0)
                    {
                        promise.TrySetResult(results);
                    }
                });
            }
            return new UniTask<T[]>(promise);
        }

        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks) => WhenAll(tasks.ToArray());

        // Index of the first task to finish; its failure or cancellation is passed on.
        public static UniTask<int> WhenAny(params UniTask[] tasks)
        {
            if (tasks.Length == 0)
            {
                throw new ArgumentException("WhenAny needs at least one task.", nameof(tasks));
            }
            var promise = new Promise<int>();
            for (var i = 0; i < tasks.Length; i++)
            {
                var index = i;
                var awaiter = tasks[i].GetAwaiter();
                awaiter.OnCompleted(() =>
                {
                    try
                    {
                        awaiter.GetResult();
                    }
                    catch (Exception e)
                    {
                        promise.TrySetException(e);
                        return;
                    }
                    promise.TrySetResult(index);
                });
            }
            return new UniTask<int>(promise);
        }
    }
}
