// Stand-in for UnityEngine.SceneManagement.SceneManager: a plain stand-in written from this program's
// callers. No scene content exists here: the manager keeps the list of loaded scenes (each owns the root
// objects made while it was active or moved into it), and a load or unload completes on a later frame (a
// load waits for allowSceneActivation), raising the usual events. Scene 0 is loaded and active from the
// start. A single-mode load destroys the root objects of the scenes it unloads; those moved to the
// DontDestroyOnLoad scene stay.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class Entry
        {
            public int Handle;
            public string Name;
            public string Path;
            public int BuildIndex;
            public bool Loaded;
        }

        private static readonly List<Entry> Scenes = new List<Entry>();
        private static int _nextHandle;
        private static Entry _active;
        internal static readonly Entry Kept = new Entry { Handle = -1, Name = "DontDestroyOnLoad", BuildIndex = -1, Loaded = true };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            _active = Add(NameOf(0), 0);
            _active.Loaded = true;
        }

        internal static Entry Find(int handle) { return handle == Kept.Handle ? Kept : Scenes.FirstOrDefault(s => s.Handle == handle); }

        private static string NameOf(int buildIndex) { return "Scene" + buildIndex; }

        private static Entry Add(string name, int buildIndex)
        {
            var entry = new Entry { Handle = ++_nextHandle, Name = name, BuildIndex = buildIndex, Path = "Assets/Scenes/" + name + ".unity" };
            Scenes.Add(entry);
            return entry;
        }

        public static Scene GetActiveScene() { return new Scene(_active?.Handle ?? 0); }

        public static bool SetActiveScene(Scene scene)
        {
            var entry = Find(scene.handle);
            if (entry == null || !entry.Loaded) throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            var previous = GetActiveScene();
            _active = entry;
            if (previous != scene) activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null) throw new ArgumentException("Object to move is null");
            if (!scene.IsValid() || !scene.isLoaded) throw new ArgumentException("Scene to move to is invalid or not loaded");
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            go.SceneHandle = scene.handle;
        }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Load(NameOf(sceneBuildIndex), sceneBuildIndex, mode); }

        internal static Entry Load(string name, int buildIndex, LoadSceneMode mode)
        {
            var entry = Add(name, buildIndex);
            Timers.Schedule(() => true, () => Activate(entry, mode));
            return entry;
        }

        private static void Activate(Entry entry, LoadSceneMode mode)
        {
            if (!Scenes.Contains(entry)) return;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var old in Scenes.Where(s => s != entry).ToList()) Unload(old);
            }
            entry.Loaded = true;
            var scene = new Scene(entry.Handle);
            // A single-mode load's scene is the active one by the time sceneLoaded is raised, as in Unity.
            if (mode == LoadSceneMode.Single) SetActiveScene(scene);
            sceneLoaded?.Invoke(scene, mode);
        }

        private static void Unload(Entry entry)
        {
            bool wasActive = entry == _active;
            foreach (var root in new Scene(entry.Handle).GetRootGameObjects()) Object.DestroyImmediate(root);
            Scenes.Remove(entry);
            entry.Loaded = false;
            if (wasActive) _active = Scenes.FirstOrDefault(s => s.Loaded);
            sceneUnloaded?.Invoke(new Scene(entry.Handle));
        }
    }
}
