// Stand-in for UnityEngine.MeshFilter: a plain stand-in written from this program's callers, which read
// its shared mesh.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
