using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;

namespace Core.Api.Files.Download
{
    /// <summary>
    /// Loads one file described by the config and returns it typed as T.
    /// </summary>
    public interface ISingleTextFileLoader
    {
        // Метод возвращает результат операции с данными в определённом типе
        UniTask<Res<T>> LoadObject<T>(JsonFileUpdateConfig config, CancellationToken cancellationToken);
    }
}
