/*
 * Exposes the current packs as a read-only list, an awaitable UniTask call to refresh them, and an
 * event whose handlers receive a plain List of packs.
 */
using System;
using System.Collections.Generic;
using Core.Books;
using Cysharp.Threading.Tasks;

namespace Core.License
{
    /// <summary>Which content packs this device is licensed for.</summary>
    public interface ICallarixPackProvider
    {
        IReadOnlyList<CallarixPack> AvailableCallarixPacks { get; }
        event Action<List<CallarixPack>> OnAvailableCallarixPacksUpdate;
        UniTask UpdateAvailableCallarixPacks();
    }
}
