/*
 * Keeps a dictionary of the live assets, keyed by Id. It is filled and emptied through Asset's
 * static Initialized and Removed events, which the constructor subscribes to. Dispose detaches
 * those handlers; until it is called, the static events keep a reference to this registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Assets
{
    /// <summary>Every asset present in the loaded scenes, found by id.</summary>
    public class AssetRegistry : IDisposable
    {
        private readonly Dictionary<string, Asset> _assets = new Dictionary<string, Asset>();

        public AssetRegistry()
        {
            Asset.Initialized += Register;
            Asset.Removed += Unregister;
        }

        public IEnumerable<Asset> All => _assets.Values.Where(a => a != null);

        public void Register(Asset asset)
        {
            // A later asset with the same Id replaces the earlier entry.
            if (asset != null) _assets[asset.Id] = asset;
        }

        public void Unregister(Asset asset)
        {
            // The entry is removed only when it is this very asset, so destroying a replaced
            // duplicate leaves its successor registered.
            if (asset != null && _assets.TryGetValue(asset.Id, out var known) && known == asset) _assets.Remove(asset.Id);
        }

        /// <summary>Null when no such asset is loaded.</summary>
        public Asset GetAssetById(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            // A destroyed Unity object compares equal to null, so a stale entry also gives null.
            return _assets.TryGetValue(id, out var asset) && asset != null ? asset : null;
        }

        public void Dispose()
        {
            Asset.Initialized -= Register;
            Asset.Removed -= Unregister;
            _assets.Clear();
        }
    }
}
