// Stand-in for UnityEngine.AddressableAssets.ResourceLocators.ResourceLocationMap: a plain stand-in written from
// this program's callers. A map answers the keys it was given.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public class ResourceLocationMap : IResourceLocator
    {
        private readonly Dictionary<object, IList<IResourceLocation>> _locations = new Dictionary<object, IList<IResourceLocation>>();

        public ResourceLocationMap(string id)
        {
            LocatorId = id;
        }

        public string LocatorId { get; }

        public void Add(object key, IResourceLocation location)
        {
            if (!_locations.TryGetValue(key, out var list)) _locations[key] = list = new List<IResourceLocation>();
            list.Add(location);
        }

        public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
        {
            locations = null;
            if (key == null || !_locations.TryGetValue(key, out var all)) return false;
            var matching = all.Where(l => type == null || type == typeof(object) || type.IsAssignableFrom(l.ResourceType)).ToList();
            if (matching.Count == 0) return false;
            locations = matching;
            return true;
        }
    }
}
