// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, SpriteRenderer,
// LineRenderer, TrailRenderer), MeshFilter and ShadowCastingMode: plain stand-ins written from this
// program's callers. Nothing is drawn; renderers keep their materials and settings. As in Unity,
// `material`/`materials` hand out this renderer's own copies of the shared materials.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _shared = new Material[0];
        private bool _instanced;

        public bool enabled { get; set; } = true;
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public uint renderingLayerMask { get; set; } = 1;
        public bool forceRenderingOff { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        // A renderer here stands for one from a prefab, which carries a material in its first slot.
        private Material[] Shared
        {
            get
            {
                if (_shared.Length == 0 && !_cleared) _shared = new[] { new Material { name = "Default-Material" } };
                return _shared;
            }
        }

        private bool _cleared;

        public Material sharedMaterial
        {
            get { return Shared.Length > 0 ? Shared[0] : null; }
            set
            {
                if (_shared.Length == 0) _shared = new Material[1];
                _shared[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])Shared.Clone(); }
            set
            {
                _shared = (Material[])(value ?? new Material[0]).Clone();
                _cleared = true;
            }
        }

        public Material material
        {
            get { return materials.FirstOrDefault(); }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                if (!_instanced)
                {
                    _shared = Shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    _instanced = true;
                }
                return (Material[])_shared.Clone();
            }
            set
            {
                sharedMaterials = value;
                _instanced = true;
            }
        }

        public void GetSharedMaterials(System.Collections.Generic.List<Material> m) { m.Clear(); m.AddRange(Shared); }
        public void GetMaterials(System.Collections.Generic.List<Material> m) { m.Clear(); m.AddRange(materials); }
    }

    public class MeshRenderer : Renderer
    {
    }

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

    public class SkinnedMeshRenderer : Renderer
    {
        private float[] _weights = new float[0];

        // A placeholder renderer carries an empty mesh, as a blank prefab would.
        public Mesh sharedMesh { get; set; } = new Mesh();
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public bool updateWhenOffscreen { get; set; }
        public Bounds localBounds { get; set; }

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

    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[2];

        public int positionCount { get { return _positions.Length; } set { Array.Resize(ref _positions, Math.Max(0, value)); } }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public AnimationCurve widthCurve { get; set; }
        public Gradient colorGradient { get; set; }

        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
        public Vector3 GetPosition(int index) { return _positions[index]; }
        public void SetPositions(Vector3[] positions) { _positions = (Vector3[])(positions ?? new Vector3[0]).Clone(); }

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, _positions.Length);
            Array.Copy(_positions, positions, n);
            return n;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public void Clear() { }
    }
}
