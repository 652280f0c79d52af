// Stand-in for UnityEngine.SceneManagement.SceneManager: a plain stand-in written from this program's
// callers. Scenes do not exist here: the manager keeps the list of "loaded" scene names, and a load or
// unload completes on a later frame (a load waits for allowSceneActivation), raising the usual events.
// Scene 0 is loaded and active from the start. Objects are not destroyed by a single-mode load, since no
// object here records which scene it belongs to.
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

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            _active = Add(NameOf(0), 0);
            _active.Loaded = true;
        }

        public static int sceneCount { get { return Scenes.Count; } }
        public static int loadedSceneCount { get { return Scenes.Count(s => s.Loaded); } }
        public static int sceneCountInBuildSettings { get; set; } = 1;

        internal static Entry Find(int handle) { return Scenes.FirstOrDefault(s => s.Handle == handle); }

        private static string NameOf(int buildIndex) { return "Scene" + buildIndex; }

        private static Entry Add(string name, int buildIndex)
        {
            var entry = new Entry { Handle = ++_nextHandle, Name = name, BuildIndex = buildIndex, Path = "Assets/Scenes/" + name + ".unity" };
            Scenes.Add(entry);
            return entry;
        }

        private static int IndexOf(string name)
        {
            var known = Scenes.FirstOrDefault(s => s.Name == name || s.Path == name);
            if (known != null) return known.BuildIndex;
            return name != null && name.StartsWith("Scene") && int.TryParse(name.Substring(5), out var i) ? i : -1;
        }

        public static Scene GetActiveScene() { return new Scene(_active?.Handle ?? 0); }
        public static Scene GetSceneAt(int index) { return new Scene(Scenes[index].Handle); }
        public static Scene GetSceneByName(string name) { return new Scene(Scenes.FirstOrDefault(s => s.Name == name)?.Handle ?? 0); }
        public static Scene GetSceneByPath(string scenePath) { return new Scene(Scenes.FirstOrDefault(s => s.Path == scenePath)?.Handle ?? 0); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { return new Scene(Scenes.FirstOrDefault(s => s.BuildIndex == buildIndex)?.Handle ?? 0); }

        public static bool SetActiveScene(Scene scene)
        {
            var entry = Find(scene.handle);
            if (entry == null || !entry.Loaded) throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            var previous = GetActiveScene();
            _active = entry;
            if (previous != scene) activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static Scene CreateScene(string sceneName)
        {
            if (Scenes.Any(s => s.Name == sceneName)) throw new ArgumentException("A scene named '" + sceneName + "' already exists");
            var entry = Add(sceneName, -1);
            entry.Loaded = true;
            return new Scene(entry.Handle);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null) throw new ArgumentException("Object to move is null");
            if (!scene.IsValid() || !scene.isLoaded) throw new ArgumentException("Scene to move to is invalid or not loaded");
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
        }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Load(NameOf(sceneBuildIndex), sceneBuildIndex, mode); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(sceneName, IndexOf(sceneName), mode); }
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) { return new Scene(Load(sceneName, IndexOf(sceneName), parameters.loadSceneMode).Handle); }
        public static Scene LoadScene(int sceneBuildIndex, LoadSceneParameters parameters) { return new Scene(Load(NameOf(sceneBuildIndex), sceneBuildIndex, parameters.loadSceneMode).Handle); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadAsync(NameOf(sceneBuildIndex), sceneBuildIndex, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return LoadAsync(sceneName, IndexOf(sceneName), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) { return LoadAsync(sceneName, IndexOf(sceneName), parameters.loadSceneMode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneParameters parameters) { return LoadAsync(NameOf(sceneBuildIndex), sceneBuildIndex, parameters.loadSceneMode); }

        private static Entry Load(string name, int buildIndex, LoadSceneMode mode)
        {
            var entry = Add(name, buildIndex);
            Timers.Schedule(() => true, () => Activate(entry, mode));
            return entry;
        }

        private static AsyncOperation LoadAsync(string name, int buildIndex, LoadSceneMode mode)
        {
            var op = new SceneOperation();
            var entry = Add(name, buildIndex);
            op.progress = 0.9f;
            Timers.Schedule(() => op.allowSceneActivation, () =>
            {
                Activate(entry, mode);
                op.Finish();
            });
            return op;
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
            sceneLoaded?.Invoke(scene, mode);
            if (mode == LoadSceneMode.Single) SetActiveScene(scene);
        }

        private static void Unload(Entry entry)
        {
            bool wasActive = entry == _active;
            Scenes.Remove(entry);
            entry.Loaded = false;
            if (wasActive) _active = Scenes.FirstOrDefault(s => s.Loaded);
            sceneUnloaded?.Invoke(new Scene(entry.Handle));
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadAsync(Scenes.FirstOrDefault(s => s.BuildIndex == sceneBuildIndex)); }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadAsync(Scenes.FirstOrDefault(s => s.Name == sceneName || s.Path == sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadAsync(Find(scene.handle)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) { return UnloadSceneAsync(scene); }

        // Unity refuses to unload the last loaded scene, and answers null for a scene it does not have.
        private static AsyncOperation UnloadAsync(Entry entry)
        {
            if (entry == null || !entry.Loaded) throw new ArgumentException("Scene to unload is invalid");
            if (Scenes.Count(s => s.Loaded) <= 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + entry.Path + "(" + entry.Name + "), is not supported. Please use SceneManager.LoadScene()/EditorSceneManager.OpenScene() to switch to another scene.");
                return null;
            }
            var op = new SceneOperation();
            Timers.Schedule(() => true, () =>
            {
                if (Scenes.Contains(entry)) Unload(entry);
                op.Finish();
            });
            return op;
        }

        private sealed class SceneOperation : AsyncOperation
        {
            public void Finish() { SetDone(); }
        }
    }
}
