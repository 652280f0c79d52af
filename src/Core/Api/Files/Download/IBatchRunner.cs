using System;
using System.Collections.Generic;
using Core.Common;
using Cysharp.Threading.Tasks;

namespace Core.Api.Files.Download
{
    /// <summary>
    /// The runner gets task factories, so it decides when each task starts.
    /// </summary>
    public interface IBatchRunner
    {
        // Объявляем метод, который принимает список задач (всегда async) и возвращает результат выполнения операции в целом
        UniTask<Res> RunBatch(IEnumerable<Func<UniTask<Res>>> tasks);
    }
}
