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
        public static UniTask WhenAll(params UniTask[] tasks)
        {
            var promise = new Promise();
            var remaining = tasks.Length;
            if (remaining == 0)
            {
                return CompletedTask;
            }
            foreach (var task in tasks)
            {
                var awaiter = task.GetAwaiter();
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
                    if (System.Threading.Interlocked.Decrement(ref remaining) == 0)
                    {
                        promise.TrySetResult();
                    }
                });
            }
            return new UniTask(promise);
        }

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => WhenAll(tasks.ToArray());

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

        public static async UniTask<(T1, T2)> WhenAll<T1, T2>(UniTask<T1> task1, UniTask<T2> task2)
        {
            await WhenAll(new UniTask[] { task1, task2 });
            return (task1.GetAwaiter().GetResult(), task2.GetAwaiter().GetResult());
        }

        public static async UniTask<(T1, T2, T3)> WhenAll<T1, T2, T3>(UniTask<T1> task1, UniTask<T2> task2, UniTask<T3> task3)
        {
            await WhenAll(new UniTask[] { task1, task2, task3 });
            return (task1.GetAwaiter().GetResult(), task2.GetAwaiter().GetResult(), task3.GetAwaiter().GetResult());
        }

        public static async UniTask<(T1, T2, T3, T4)> WhenAll<T1, T2, T3, T4>(UniTask<T1> task1, UniTask<T2> task2,
            UniTask<T3> task3, UniTask<T4> task4)
        {
            await WhenAll(new UniTask[] { task1, task2, task3, task4 });
            return (task1.GetAwaiter().GetResult(), task2.GetAwaiter().GetResult(), task3.GetAwaiter().GetResult(),
                task4.GetAwaiter().GetResult());
        }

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

        public static UniTask<int> WhenAny(IEnumerable<UniTask> tasks) => WhenAny(tasks.ToArray());

        public static UniTask<(int winArgumentIndex, T result)> WhenAny<T>(params UniTask<T>[] tasks)
        {
            if (tasks.Length == 0)
            {
                throw new ArgumentException("WhenAny needs at least one task.", nameof(tasks));
            }
            var promise = new Promise<(int, T)>();
            for (var i = 0; i < tasks.Length; i++)
            {
                var index = i;
                var awaiter = tasks[i].GetAwaiter();
                awaiter.OnCompleted(() =>
                {
                    T result;
                    try
                    {
                        result = awaiter.GetResult();
                    }
                    catch (Exception e)
                    {
                        promise.TrySetException(e);
                        return;
                    }
                    promise.TrySetResult((index, result));
                });
            }
            return new UniTask<(int, T)>(promise);
        }

        public static UniTask<(int winArgumentIndex, T result)> WhenAny<T>(IEnumerable<UniTask<T>> tasks)
        {
            return WhenAny(tasks.ToArray());
        }

        // (true, result) when the typed task finishes first, (false, default) when the other does.
        public static async UniTask<(bool hasResultLeft, T result)> WhenAny<T>(UniTask<T> leftTask, UniTask rightTask)
        {
            var index = await WhenAny(new UniTask[] { leftTask, rightTask });
            return index == 0 ? (true, leftTask.GetAwaiter().GetResult()) : (false, default);
        }
    }
}
