// Stand-in for UnityEngine.MeshFilter: a plain stand-in written from this program's callers. As in Unity,
// `mesh` hands out this filter's own copy of the shared mesh.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;

        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (_mesh == null)
                {
                    _mesh = new Mesh { name = (sharedMesh != null ? sharedMesh.name : "") + " Instance" };
                    if (sharedMesh != null) _mesh.CopyFrom(sharedMesh);
                    sharedMesh = _mesh;
                }
                return _mesh;
            }
            set
            {
                _mesh = value;
                sharedMesh = value;
            }
        }
    }
}
