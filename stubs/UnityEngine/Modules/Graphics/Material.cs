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
        public string[] shaderKeywords { get { return new List<string>(_keywords).ToArray(); } set { _keywords.Clear(); if (value != null) _keywords.UnionWith(value); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        private T Get<T>(string key, T fallback) { return _props.TryGetValue(key, out var v) && v is T t ? t : fallback; }

        public bool HasProperty(string name) { return _props.ContainsKey(name); }
        public bool HasProperty(int id) { return HasProperty(Shader.NameOf(id)); }
        public void SetColor(string name, Color value) { _props[name] = value; }
        public void SetColor(int id, Color value) { SetColor(Shader.NameOf(id), value); }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public Color GetColor(int id) { return GetColor(Shader.NameOf(id)); }
        public void SetFloat(string name, float value) { _props[name] = value; }
        public void SetFloat(int id, float value) { SetFloat(Shader.NameOf(id), value); }
        public float GetFloat(string name) { return Get(name, 0f); }
        public float GetFloat(int id) { return GetFloat(Shader.NameOf(id)); }
        public void SetInt(string name, int value) { _props[name] = (float)value; }
        public void SetInt(int id, int value) { SetInt(Shader.NameOf(id), value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int id) { return GetInt(Shader.NameOf(id)); }
        public void SetInteger(string name, int value) { SetInt(name, value); }
        public int GetInteger(string name) { return GetInt(name); }
        public void SetVector(string name, Vector4 value) { _props[name] = value; }
        public void SetVector(int id, Vector4 value) { SetVector(Shader.NameOf(id), value); }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
        public Vector4 GetVector(int id) { return GetVector(Shader.NameOf(id)); }
        public void SetTexture(string name, Texture value) { _props[name] = value; }
        public void SetTexture(int id, Texture value) { SetTexture(Shader.NameOf(id), value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public Texture GetTexture(int id) { return GetTexture(Shader.NameOf(id)); }
        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }
        public void SetOverrideTag(string tag, string value) { _tags[tag] = value; }

        public string GetTag(string tag, bool searchFallbacks) { return GetTag(tag, searchFallbacks, ""); }

        public string GetTag(string tag, bool searchFallbacks, string defaultValue)
        {
            return _tags.TryGetValue(tag, out var v) ? v : defaultValue;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (var kv in mat._props) _props[kv.Key] = kv.Value;
        }
    }
}
