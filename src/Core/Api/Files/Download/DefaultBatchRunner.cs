/*
 * Runs a batch of result-returning task factories with at most three in flight, waits for all of
 * them to finish, and reports the first failure in input order, or success if none failed.
 */
using System.Linq;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;

namespace Core.Api.Files.Download
{
    [UsedImplicitly]
    public class DefaultBatchRunner : IBatchRunner
    {
        public async UniTask<Res> RunBatch(System.Collections.Generic.IEnumerable<System.Func<UniTask<Res>>> tasks)
        {
            // Each call creates its own semaphore, so the limit of three applies within one batch,
            // not across batches.
            using var semaphore = new SemaphoreSlim(3);

            return (await UniTask.WhenAll(tasks.USelect(task => RunWithSemaphore(task, semaphore))))
                .FirstOrDefault(r => r.IsErr())
                ?? Res.Ok();
        }

        private static async UniTask<Res> RunWithSemaphore(System.Func<UniTask<Res>> task, SemaphoreSlim semaphore)
        {
            await semaphore.WaitAsync();

            try
            {
                return await task();
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
