// Stand-in for UnityEngine.ResourceManagement.ResourceManager: a plain stand-in written from this program's
// callers. Holds the hooks callers set; no provider exists here.
using System;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager : IDisposable
    {
        public Action<UnityWebRequest> WebRequestOverride { get; set; }
        public Func<IResourceLocation, string> InternalIdTransformFunc { get; set; }

        public void Dispose() { }
    }
}
