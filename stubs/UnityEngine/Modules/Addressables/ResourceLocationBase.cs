// Stand-in for UnityEngine.ResourceManagement.ResourceLocations.ResourceLocationBase: a plain stand-in
// written from this program's callers. The location of one catalog entry, with no dependencies.
using System;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public class ResourceLocationBase : IResourceLocation
    {
        public ResourceLocationBase(string primaryKey, string internalId, Type resourceType)
        {
            PrimaryKey = primaryKey;
            InternalId = internalId;
            ResourceType = resourceType;
        }

        public string InternalId { get; }
        public string PrimaryKey { get; }
        public Type ResourceType { get; }
        public IList<IResourceLocation> Dependencies { get; } = new List<IResourceLocation>();
        public bool HasDependencies { get { return false; } }
    }
}
