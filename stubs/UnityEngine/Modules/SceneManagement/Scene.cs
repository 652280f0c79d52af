// Stand-in for UnityEngine.SceneManagement.Scene and its small companions (LoadSceneMode,
// LoadSceneParameters): plain stand-ins written from this program's callers.
// A scene is a name in SceneManager's list of loaded scenes; it owns the root objects made in it or moved
// to it.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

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
        public bool isLoaded { get { return SceneManager.Find(_handle)?.Loaded ?? false; } }

        public GameObject[] GetRootGameObjects()
        {
            var handle = _handle;
            if (!isLoaded) return new GameObject[0];
            return GameObject.AllSnapshot().FindAll(g => g.transform.parent == null && g.SceneHandle == handle).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a._handle == b._handle; }
        public static bool operator !=(Scene a, Scene b) { return a._handle != b._handle; }
        public bool Equals(Scene other) { return _handle == other._handle; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return _handle; }
    }
}
