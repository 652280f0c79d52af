// Stand-in for UnityEngine.Material: a plain stand-in written from this program's callers. Keeps its
// properties, keywords and tags by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();
        private readonly Dictionary<string, string> _tags = new Dictionary<string, string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var kv in source._props) _props[kv.Key] = kv.Value;
            _keywords.UnionWith(source._keywords);
            foreach (var kv in source._tags) _tags[kv.Key] = kv.Value;
        }

        public Material() : this(Shader.Find("Standard")) { }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        private T Get<T>(string key, T fallback) { return _props.TryGetValue(key, out var v) && v is T t ? t : fallback; }
        public void SetColor(string name, Color value) { _props[name] = value; }
        public void SetColor(int id, Color value) { SetColor(Shader.NameOf(id), value); }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetFloat(string name, float value) { _props[name] = value; }
        public void SetFloat(int id, float value) { SetFloat(Shader.NameOf(id), value); }
        public void SetTexture(string name, Texture value) { _props[name] = value; }
        public void SetTexture(int id, Texture value) { SetTexture(Shader.NameOf(id), value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public Texture GetTexture(int id) { return GetTexture(Shader.NameOf(id)); }

        /// <summary>
        /// searchFallbacks is ignored, and tags come only from this material's own table, which
        /// only the copy constructor fills. So a new material gives defaultValue, unlike Unity,
        /// which reads tags from the shader.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue)
        {
            return _tags.TryGetValue(tag, out var v) ? v : defaultValue;
        }
    }
}
