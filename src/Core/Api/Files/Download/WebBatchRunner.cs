/*
 * Starts every task factory at once with no concurrency limit, waits for all of them, and returns
 * the first failure in input order or success.
 */
using System.Linq;
using Core.Common;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;

namespace Core.Api.Files.Download
{
    [UsedImplicitly]
    public class WebBatchRunner : IBatchRunner
    {
        public async UniTask<Res> RunBatch(System.Collections.Generic.IEnumerable<System.Func<UniTask<Res>>> tasks)
        {
            return (await UniTask.WhenAll(tasks.USelect(async task => await task())))
                .FirstOrDefault(r => r.IsErr())
                ?? Res.Ok();
        }
    }
}
