// Stand-in for UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation: a plain stand-in
// written from this program's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        IList<IResourceLocation> Dependencies { get; }
        bool HasDependencies { get; }
        string PrimaryKey { get; }
        Type ResourceType { get; }
    }
}
