// Stand-in for UnityEngine.MeshFilter: a plain stand-in written from this program's callers. As in Unity,
// `mesh` hands out this filter's own copy of the shared mesh.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {

        public Mesh sharedMesh { get; set; }
    }
}
