// Stand-in for UnityEngine.SkinnedMeshRenderer: a plain stand-in written from this program's callers. Keeps
// blend shape weights for the shapes its mesh names; baking copies the mesh (nothing is skinned here).
using System;

namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        private float[] _weights = new float[0];

        // A placeholder renderer carries an empty mesh, as a blank prefab would.
        public Mesh sharedMesh { get; set; } = new Mesh();
        public bool updateWhenOffscreen { get; set; }

        public float GetBlendShapeWeight(int index)
        {
            Check(index);
            return index < _weights.Length ? _weights[index] : 0f;
        }

        public void SetBlendShapeWeight(int index, float value)
        {
            Check(index);
            if (index >= _weights.Length) Array.Resize(ref _weights, index + 1);
            _weights[index] = value;
        }

        private void Check(int index)
        {
            int count = sharedMesh != null ? sharedMesh.blendShapeCount : 0;
            if (index < 0 || index >= count) throw new ArgumentException("Index out of bounds");
        }

        public void BakeMesh(Mesh mesh) { BakeMesh(mesh, false); }

        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (sharedMesh != null) mesh.CopyFrom(sharedMesh);
            else mesh.Clear();
        }
    }
}
