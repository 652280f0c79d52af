// Stand-in for UnityEngine.Mesh: a plain stand-in written from this program's callers. Keeps vertices,
// sub-mesh triangle lists and named blend shapes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private List<int[]> _subMeshes = new List<int[]> { new int[0] };
        private readonly List<string> _blendShapes = new List<string>();
        private Vector3[] _vertices = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }
        public int blendShapeCount { get { return _blendShapes.Count; } }

        public int[] GetTriangles(int submesh) { return (int[])Sub(submesh).Clone(); }

        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true); }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            Sub(submesh);
            // The calculateBounds flag is ignored and indices are not checked against the vertex
            // count, while Unity recalculates bounds when the flag is true and rejects indices
            // past the vertices.
            _subMeshes[submesh] = (int[])(triangles ?? new int[0]).Clone();
        }

        private int[] Sub(int submesh)
        {
            if (submesh < 0 || submesh >= _subMeshes.Count) throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            return _subMeshes[submesh];
        }

        public int GetBlendShapeIndex(string blendShapeName) { return _blendShapes.IndexOf(blendShapeName); }

        // Names the shape (a model's importer adds them so); its deltas are not kept, since nothing is drawn.
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!_blendShapes.Contains(shapeName)) _blendShapes.Add(shapeName);
        }

        public void Clear() { Clear(true); }

        public void Clear(bool keepVertexLayout)
        {
            _vertices = new Vector3[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = new Vector2[0];
            colors = new Color[0];
            _subMeshes = new List<int[]> { new int[0] };
            bounds = default;
        }

        internal void CopyFrom(Mesh source)
        {
            _vertices = source._vertices.ToArray();
            normals = source.normals.ToArray();
            tangents = source.tangents.ToArray();
            uv = source.uv.ToArray();
            colors = source.colors.ToArray();
            _subMeshes = source._subMeshes.Select(t => t.ToArray()).ToList();
            bounds = source.bounds;
        }
    }
}
