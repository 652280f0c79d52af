/*
 * Declares a disposable loader exposing its LoadSource, loaded data, an update event and an
 * asynchronous Reinitialize.
 */
using System;
using Core.Common;
using Cysharp.Threading.Tasks;

namespace Core.Books.V2.Source
{
    public interface IDbSourceLoader : IDisposable
    {
        LoadSource Source { get; }

        event Action OnUpdate;
        DbSourceLoaderData Data { get; }
        UniTask Reinitialize();
    }
}
