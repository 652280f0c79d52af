// Stand-in for UnityEngine.Caching: a plain stand-in written from this program's callers. The bundle
// cache is a folder under persistentDataPath that clearing empties.
using System.IO;

namespace UnityEngine
{
    public static class Caching
    {
        public static string defaultCachePath { get { return Path.Combine(Application.persistentDataPath, "UnityCache"); } }

        public static bool ClearCache()
        {
            var path = defaultCachePath;
            if (Directory.Exists(path)) Directory.Delete(path, true);
            return true;
        }
    }
}
