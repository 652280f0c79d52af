// Stand-in for UnityEngine.Shader: a plain stand-in written from this program's callers. Shaders are
// names here; property names map to stable ids.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            return string.IsNullOrEmpty(name) ? null : new Shader { name = name };
        }

        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out var id)) Ids[name] = id = Ids.Count + 1;
                return id;
            }
        }

        internal static string NameOf(int id)
        {
            lock (Ids)
            {
                foreach (var kv in Ids) if (kv.Value == id) return kv.Key;
            }
            return "#" + id;
        }
    }
}
