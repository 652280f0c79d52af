// Stand-in for UnityEngine.Renderer and MeshRenderer: plain stand-ins written from this
// program's callers. Nothing is drawn; renderers keep their materials and settings. As in Unity,
// `material`/`materials` hand out this renderer's own copies of the shared materials.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _shared = new Material[0];
        private bool _instanced;

        public bool enabled { get; set; } = true;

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
    }
}
