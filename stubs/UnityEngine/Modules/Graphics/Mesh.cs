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

        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = value ?? new Vector3[0]; RecalculateBounds(); } }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int vertexCount { get { return _vertices.Length; } }
        public Bounds bounds { get; set; }
        public bool isReadable { get { return true; } }
        public int blendShapeCount { get { return _blendShapes.Count; } }

        public int subMeshCount
        {
            get { return _subMeshes.Count; }
            set
            {
                var next = new List<int[]>();
                for (int i = 0; i < Math.Max(0, value); i++) next.Add(i < _subMeshes.Count ? _subMeshes[i] : new int[0]);
                _subMeshes = next;
            }
        }

        public int[] triangles
        {
            get { return _subMeshes.SelectMany(t => t).ToArray(); }
            set { _subMeshes = new List<int[]> { value ?? new int[0] }; }
        }

        public int[] GetTriangles(int submesh) { return (int[])Sub(submesh).Clone(); }
        public int[] GetIndices(int submesh) { return GetTriangles(submesh); }

        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true); }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            Sub(submesh);
            _subMeshes[submesh] = (int[])(triangles ?? new int[0]).Clone();
        }

        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles?.ToArray(), submesh); }

        private int[] Sub(int submesh)
        {
            if (submesh < 0 || submesh >= _subMeshes.Count) throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            return _subMeshes[submesh];
        }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices?.ToArray(); }
        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(_vertices); }

        public int GetBlendShapeIndex(string blendShapeName) { return _blendShapes.IndexOf(blendShapeName); }

        public string GetBlendShapeName(int shapeIndex)
        {
            if (shapeIndex < 0 || shapeIndex >= _blendShapes.Count) throw new ArgumentException("Index out of bounds");
            return _blendShapes[shapeIndex];
        }

        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!_blendShapes.Contains(shapeName)) _blendShapes.Add(shapeName);
        }

        public void ClearBlendShapes() { _blendShapes.Clear(); }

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

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var min = _vertices[0];
            var max = _vertices[0];
            foreach (var v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals() { normals = new Vector3[_vertices.Length]; }
        public void RecalculateTangents() { tangents = new Vector4[_vertices.Length]; }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }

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
