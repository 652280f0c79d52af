// Stand-in for UnityEngine.AddressableAssets.ResourceLocators.IResourceLocator: a plain stand-in
// written from this program's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}
