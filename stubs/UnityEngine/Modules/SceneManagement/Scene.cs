// Stand-in for UnityEngine.SceneManagement.Scene and its small companions (LoadSceneMode,
// LoadSceneParameters, UnloadSceneOptions): plain stand-ins written from this program's callers.
// A scene is a name in SceneManager's list of loaded scenes; no scene content exists here.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    [Flags]
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public enum LocalPhysicsMode { None = 0, Physics2D = 1, Physics3D = 2 }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;

        public LoadSceneParameters(LoadSceneMode mode)
        {
            loadSceneMode = mode;
            localPhysicsMode = LocalPhysicsMode.None;
        }

        public LoadSceneParameters(LoadSceneMode mode, LocalPhysicsMode physicsMode)
        {
            loadSceneMode = mode;
            localPhysicsMode = physicsMode;
        }
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        public int handle { get { return _handle; } }
        public bool IsValid() { return SceneManager.Find(_handle) != null; }
        public string name { get { return SceneManager.Find(_handle)?.Name; } }
        public string path { get { return SceneManager.Find(_handle)?.Path; } }
        public int buildIndex { get { return SceneManager.Find(_handle)?.BuildIndex ?? -1; } }
        public bool isLoaded { get { return SceneManager.Find(_handle)?.Loaded ?? false; } }
        public bool isDirty { get { return false; } }
        public bool isSubScene { get; set; }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        // Objects are not kept per scene here: the active scene holds every root object.
        public GameObject[] GetRootGameObjects()
        {
            if (!isLoaded || this != SceneManager.GetActiveScene()) return new GameObject[0];
            return Array.FindAll(Object.FindObjectsOfType<GameObject>(true), g => g.transform.parent == null);
        }

        public static bool operator ==(Scene a, Scene b) { return a._handle == b._handle; }
        public static bool operator !=(Scene a, Scene b) { return a._handle != b._handle; }
        public bool Equals(Scene other) { return _handle == other._handle; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return _handle; }
    }
}
