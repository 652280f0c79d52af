// Stand-in for UnityEngine.ResourceManagement.ResourceLocations.ResourceLocationBase: a plain stand-in written
// from this program's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public class ResourceLocationBase : IResourceLocation
    {
        private readonly List<IResourceLocation> _dependencies;

        public ResourceLocationBase(string name, string id, string providerId, Type t, params IResourceLocation[] dependencies)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            PrimaryKey = name;
            InternalId = id;
            ProviderId = providerId;
            ResourceType = t ?? typeof(object);
            _dependencies = new List<IResourceLocation>(dependencies ?? new IResourceLocation[0]);
        }

        public string InternalId { get; set; }
        public string ProviderId { get; }
        public IList<IResourceLocation> Dependencies { get { return _dependencies; } }
        public bool HasDependencies { get { return _dependencies.Count > 0; } }
        public object Data { get; set; }
        public string PrimaryKey { get; set; }
        public Type ResourceType { get; }

        public int DependencyHashCode
        {
            get
            {
                int hash = 17;
                foreach (var d in _dependencies) hash = hash * 31 + d.Hash(typeof(object));
                return hash;
            }
        }

        public int Hash(Type resultType) { return (InternalId.GetHashCode() * 31 + ProviderId?.GetHashCode() ?? 0) * 31 + (resultType ?? typeof(object)).GetHashCode(); }
        public void ComputeDependencyHash() { }
        public override string ToString() { return InternalId; }
    }
}
