// Stand-in for UnityEngine.AddressableAssets.Addressables: a plain stand-in written from this program's
// callers. No asset bundle exists here: a content catalog is a JSON file listing its entries,
// {"Entries":[{"Key":"vl66","Type":"Scene"},{"Key":"...","Type":"Prefab"}]}, and each entry becomes a key of
// the catalog's locator. A located scene loads as a blank scene of that name, a located prefab instantiates
// as a blank placeholder, and nothing is left to download; a load of an unknown key fails as Addressables'
// does (Status Failed with an InvalidKeyException). Results arrive on the main thread on a later frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public enum MergeMode { None = 0, UseFirst = 0, Union = 1, Intersection = 2 }

        private static readonly List<IResourceLocator> Locators = new List<IResourceLocator>();
        private static bool _initialized;

        public static ResourceManager ResourceManager { get; } = new ResourceManager();
        public static IEnumerable<IResourceLocator> ResourceLocators { get { return Locators.ToArray(); } }

        public static Func<IResourceLocation, string> InternalIdTransformFunc
        {
            get { return ResourceManager.InternalIdTransformFunc; }
            set { ResourceManager.InternalIdTransformFunc = value; }
        }

        private static AsyncOperationHandle<T> Done<T>(string name, T result, Exception error = null, bool autoRelease = false)
        {
            return new AsyncOperationHandle<T>(ResourceOperation.Finish(name, result, error, autoRelease));
        }

        // A catalog that can be read becomes a locator of its entries; a missing or unreadable one fails the
        // operation.
        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath, bool autoReleaseHandle, string providerSuffix = null)
        {
            _initialized = true;
            var path = catalogPath;
            if (path != null && path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = new Uri(path).LocalPath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                var error = new Exception($"Unable to load ContentCatalogData from location {catalogPath}");
                return Done<IResourceLocator>("ContentCatalogProvider", null, error, autoReleaseHandle);
            }
            var locator = new ResourceLocationMap(catalogPath + (providerSuffix ?? ""));
            try
            {
                foreach (var entry in JObject.Parse(File.ReadAllText(path))["Entries"] ?? new JArray())
                {
                    var key = (string)entry["Key"];
                    var type = (string)entry["Type"] == "Scene" ? typeof(SceneInstance) : typeof(GameObject);
                    locator.Add(key, new ResourceLocationBase(key, key, type));
                }
            }
            catch (Exception e)
            {
                return Done<IResourceLocator>("ContentCatalogProvider", null, new Exception($"Unable to read ContentCatalogData from location {catalogPath}: {e.Message}"), autoReleaseHandle);
            }
            RemoveResourceLocator(Locators.FirstOrDefault(l => l.LocatorId == locator.LocatorId));
            Locators.Add(locator);
            return Done<IResourceLocator>("ContentCatalogProvider", locator, null, autoReleaseHandle);
        }

        public static void RemoveResourceLocator(IResourceLocator locator)
        {
            if (locator != null) Locators.Remove(locator);
        }

        public static void ClearResourceLocators() { Locators.Clear(); }

        private static IEnumerable<object> Keys(object key)
        {
            if (key is string || !(key is IEnumerable list)) return new[] { key };
            return list.Cast<object>();
        }

        private static bool TryLocate(object key, Type type, MergeMode mode, out IList<IResourceLocation> found)
        {
            found = null;
            IEnumerable<IResourceLocation> result = null;
            foreach (var k in Keys(key))
            {
                var forKey = new List<IResourceLocation>();
                foreach (var locator in Locators)
                {
                    if (locator.Locate(k is IResourceLocation l ? l.PrimaryKey : k, type, out var locs)) forKey.AddRange(locs);
                }
                if (k is IResourceLocation location) forKey = new List<IResourceLocation> { location };
                if (result == null) result = forKey;
                else if (mode == MergeMode.Intersection) result = result.Intersect(forKey);
                else if (mode == MergeMode.Union) result = result.Union(forKey);
                if (forKey.Count > 0 && mode == MergeMode.UseFirst) break;
            }
            found = result?.Distinct().ToList() ?? new List<IResourceLocation>();
            return found.Count > 0;
        }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            TryLocate(key, type, MergeMode.Union, out var found);
            return Done("LoadResourceLocationsAsync", found);
        }

        // A located prefab becomes a blank placeholder under the parent.
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            if (!TryLocate(key, typeof(GameObject), MergeMode.Union, out _))
                return Done<GameObject>($"InstantiateAsync({key})", null, new InvalidKeyException(key, typeof(GameObject)));
            // The instantiateInWorldSpace and trackHandle arguments are ignored here, while
            // Addressables uses them for the placement under the parent and for tracking the
            // instance so ReleaseInstance can find it.
            return Done($"InstantiateAsync({key})", Placeholders.BlankChild(key.ToString(), parent));
        }

        // A located scene loads as a blank scene of the key's name. The scene manager activates it on the next
        // timer pass, and the operation ends right after it in that pass.
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            var name = $"LoadSceneAsync({key})";
            if (!TryLocate(key, typeof(SceneInstance), MergeMode.Union, out _))
                return Done<SceneInstance>(name, default, new InvalidKeyException(key, typeof(SceneInstance)));
            var scene = SceneManager.Load(key.ToString(), -1, loadMode);
            var operation = new ResourceOperation(name);
            // The activateOnLoad and priority arguments are ignored here, so the scene is always
            // activated. Addressables instead leaves the scene unactivated when activateOnLoad is
            // false. The result is also default(SceneInstance) rather than an instance holding the
            // loaded scene.
            PlayerLoopRunner.Schedule(() => true, () => operation.Complete(default(SceneInstance),
                scene.Loaded ? null : new Exception($"Scene {key} was unloaded before it finished loading")));
            return new AsyncOperationHandle<SceneInstance>(operation);
        }

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
        {
            if (!TryLocate(key, typeof(object), MergeMode.Union, out _)) return Done<long>("GetDownloadSizeAsync", -1, new InvalidKeyException(key));
            return Done<long>("GetDownloadSizeAsync", 0);
        }

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(IEnumerable keys) { return GetDownloadSizeAsync((object)keys); }

        // A located key has nothing to download.
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            var error = TryLocate(key, typeof(object), MergeMode.Union, out _) ? null : new InvalidKeyException(key);
            return Done<object>($"DownloadDependenciesAsync({key})", null, error, autoReleaseHandle);
        }

        public static AsyncOperationHandle<bool> ClearDependencyCacheAsync(object key, bool autoReleaseHandle = true)
        {
            // The key is ignored and the whole cache folder is deleted, whereas Addressables
            // clears only the cached bundles that the key's dependencies use.
            return Done("ClearDependencyCacheAsync", Caching.ClearCache(), null, autoReleaseHandle);
        }

        public static void Release<TObject>(TObject obj)
        {
            // Every call only logs this error and releases nothing, even for objects that
            // Addressables loaded. Addressables instead lowers the reference count of a result it
            // tracks.
            Debug.LogError("Addressables.Release was called on an object that Addressables was not previously aware of.  Thus nothing is being released");
        }

        public static void Release(AsyncOperationHandle handle) { ReleaseHandle(handle); }

        public static bool ReleaseInstance(GameObject instance)
        {
            if (!instance) return false;
            // Any live GameObject is destroyed and true is returned here. Addressables releases
            // only instances it created and tracks, and returns false, without destroying, for any
            // other object.
            Object.Destroy(instance);
            return true;
        }

        public static bool ReleaseInstance(AsyncOperationHandle handle)
        {
            ReleaseHandle(handle);
            return true;
        }

        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle)
        {
            ReleaseHandle(handle);
            return true;
        }

        private static void ReleaseHandle(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
            {
                Debug.LogError("Attempting to release an invalid operation handle");
                return;
            }
            if (handle.Operation.Result is GameObject instance && instance) Object.Destroy(instance);
            handle.Operation.Release();
        }
    }
}
