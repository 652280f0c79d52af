// Stand-in for UnityEngine.Resources: a plain stand-in written from this program's callers.
// Assets come from files under <UNITY_STANDIN_DATA>/Resources, else under Resources/ beside the program,
// where the build copies the program's own Resources folders (any extension; text/bytes become
// TextAssets, PNG/JPEG files Texture2Ds). Nothing found gives null, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{

    public static class Resources
    {
        private static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>();

        public static string Folder { get { return Path.Combine(Path.GetDirectoryName(Application.dataPath), "Resources"); } }

        public static Object Load(string path, Type systemTypeInstance)
        {
            lock (Registered)
            {
                if (Registered.TryGetValue(path, out var o) && o != null && systemTypeInstance.IsInstanceOfType(o)) return o;
            }
            var image = systemTypeInstance == typeof(Texture2D);
            if (!image && !typeof(TextAsset).IsAssignableFrom(systemTypeInstance) && systemTypeInstance != typeof(Object)) return null;
            var file = FindFile(path);
            if (file == null) return null;
            if (!image) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            var texture = new Texture2D(2, 2) { name = Path.GetFileName(path) };
            texture.LoadImage(File.ReadAllBytes(file));
            return texture;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        private static string FindFile(string path)
        {
            return FindFile(Folder, path) ?? FindFile(Path.Combine(AppContext.BaseDirectory, "Resources"), path);
        }

        private static string FindFile(string folder, string path)
        {
            var full = Path.Combine(folder, path.Replace('/', Path.DirectorySeparatorChar));
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta"));
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            GC.Collect();
            op.SetDone();
            return op;
        }
    }
}
