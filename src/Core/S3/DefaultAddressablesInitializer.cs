/*
 * Points the Addressables system at content catalogs, preferring ones downloaded through the API
 * and falling back to catalogs already stored under the persistent data path. Reinitialize waits
 * for the S3 config provider to leave its embedded state. It then tries the network path once the
 * user is logged in; otherwise it loads every cached JSON catalog and checks that the "vl66" key
 * needs no download. Before each network attempt the current catalog files are copied to a temp
 * folder, and they are moved back if loading fails. After an offline start, connection signals
 * trigger network reloads until one succeeds, while remote bundle requests are rewritten to URLs
 * prepared by PrepareSignedUrls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Core.Api.Addressables;
using Core.Api.Files.Download;
using Core.Common;
using Core.PF.TitleData;
using Core.Signals;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Supyrb;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using Debug = UnityEngine.Debug;

namespace Core.S3
{
    [UsedImplicitly]
    public sealed class DefaultAddressablesInitializer : IAddressablesInitializer, IDisposable
    {
        /// <summary>
        /// Obtained only when the offline path succeeds; it stays null after a network start, so
        /// the null-conditional calls on it do nothing then.
        /// </summary>
        private ConnectionSignal _connectionSignal;
        private readonly IApiAccessProvider _apiAccessProvider;
        /// <summary>
        /// Token for the current Initialize run; Reinitialize cancels the previous one so two runs
        /// never proceed together.
        /// </summary>
        private CancellationTokenSource _initCts;
        /// <summary>
        /// Maps a URL path key (the path without its leading slash) to its signed URL;
        /// PrepareSignedUrls empties it and then swaps in the API's map, so only locations from the
        /// latest call resolve.
        /// </summary>
        private Dictionary<string, string> _signedUrls;
        private readonly IS3ConfigProvider _s3ConfigProvider;
        /// <summary>
        /// Token for the current network reload; each new connected event cancels the previous
        /// attempt.
        /// </summary>
        private CancellationTokenSource _reloadCts;
        /// <summary>
        /// EmbeddedClient while nothing is loaded or loading failed, NetworkCache after downloaded
        /// catalogs load, EmbeddedAddressables after cached catalogs pass the offline checks.
        /// </summary>
        public LoadSource Source { get; private set; }

        public DefaultAddressablesInitializer(IS3ConfigProvider s3ConfigProvider,
            IApiAccessProvider apiAccessProvider)
        {
            _s3ConfigProvider = s3ConfigProvider;
            _apiAccessProvider = apiAccessProvider;
            _signedUrls = new Dictionary<string, string>();
            // Installs the hook on the shared resource manager, so every Addressables web request
            // from then on passes through this instance.
            Addressables.ResourceManager.WebRequestOverride = WebRequestOverride;
            // Fire-and-forget: the constructor returns at once and Source stays EmbeddedClient
            // until loading finishes.
            Reinitialize().Forget();
        }

        private void WebRequestOverride(UnityEngine.Networking.UnityWebRequest request)
        {
            // "http" also matches "https"; local file paths and other schemes reach the loader
            // unchanged.
            if (!request.url.StartsWith("http"))
            {
                return;
            }
            
            // A URL with no prepared entry becomes the empty string, since GetSignedUrl returns
            // that on a miss.
            request.url = GetSignedUrl(request.url);
        }

        public async UniTask Reinitialize()
        {
            // Reset before cancelling, so callers see the not-loaded state for the whole new run.
            Source = LoadSource.EmbeddedClient;
            _initCts?.Cancel();
            _initCts = new CancellationTokenSource();
            await Initialize(_initCts.Token);
        }

        private async UniTask Initialize(CancellationToken cancellationToken)
        {
            // Nothing happens until the config provider has resolved its source; the token ends
            // the wait if Reinitialize runs again or the object is disposed.
            await UniTask.WaitWhile(() => _s3ConfigProvider.Source == LoadSource.EmbeddedClient,
                cancellationToken: cancellationToken);

            if (_s3ConfigProvider.Source == LoadSource.NetworkCache)
            {
                await UniTask.WaitUntil(() => _apiAccessProvider.LoggedIn, cancellationToken: cancellationToken);

                // The backup is made first so a failed download can be undone; all locators are
                // then dropped so only the newly loaded catalogs resolve keys.
                TryClearTempAndCopyPreviousCatalogsToTemp();
                Addressables.ClearResourceLocators();
                UpdateUnityEditorVersion();

                var result = await LoadCatalogs(_s3ConfigProvider.S3Config.AddressablesConfig
                    .GetCatalogsCurrentPathTemplates(), cancellationToken);
                if (result.IsErr(out var ex))
                {
                    // Restores the backed-up files and falls through to the offline path below,
                    // which then reads those restored catalogs.
                    TryMoveBackPreviousCatalogsFromTemp();
                    Debug.LogError($"[AddressablesS3] Failed to load from network, trying to load from cache: {ex}");
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(DefaultAddressablesInitializer), ex,
                        nameof(Initialize));
                }
                else
                {
                    Source = LoadSource.NetworkCache;
                    Debug.Log($"[AddressablesS3] Loaded from {Source}");
                    return;
                }
            }

            try
            {
                var addressableDirPath = Application.persistentDataPath + "/com.unity.addressables/";
                if (!Directory.Exists(addressableDirPath))
                {
                    throw new Exception("Addressable directory not found");
                }

                var cachedCatalogs = Directory.EnumerateFiles(addressableDirPath, "*.json").ToList();
                // Select is lazy, so each catalog load starts only when the loop reaches it and
                // the loads run one after another.
                foreach (var locatorHandle in cachedCatalogs.Select(static (json) => Addressables.LoadContentCatalogAsync(json, true, null)))
                {
                    await locatorHandle.ToUniTask(cancellationToken: cancellationToken);
                }

                Debug.Log($"[AddressablesS3] Loaded {cachedCatalogs.Count} catalogs for offline usage");

                var locs = await Addressables.LoadResourceLocationsAsync("vl66")
                    .ToUniTask(cancellationToken: cancellationToken);
                // Offline mode needs the "vl66" key present in the loaded catalogs and, below,
                // fully cached: any nonzero download size means a bundle would still have to be
                // fetched.
                if (locs.Count == 0)
                {
                    throw new Exception("StartScene not found in catalog");
                }

                Debug.Log($"[AddressablesS3] Found {locs.Count} catalogs for start scene");

                var size = await Addressables.GetDownloadSizeAsync("vl66")
                    .ToUniTask(cancellationToken: cancellationToken);
                if (size > 0)
                {
                    throw new Exception($"StartScene is not loaded. (size={size})");
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so a superseded run is not reported as a failed offline
                // start.
                throw;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AddressablesS3] Not stand-alone: {ex}");
                // After this, Source stays EmbeddedClient and no connection listener is added, so
                // nothing retries until Reinitialize is called.
                Supyrb.Signals.Get<NotAutonomousSignal>().Dispatch(nameof(Initialize));
                return;
            }

            Source = LoadSource.EmbeddedAddressables;
            Supyrb.Signals.Get<ConnectionSignal>(out _connectionSignal);

            // Only an offline start subscribes; the listener is removed again once a network
            // reload succeeds.
            _connectionSignal.AddListener(OnConnection);

            Debug.Log($"[AddressablesS3] Loaded from {Source}");
        }

        private void OnConnection(bool connected)
        {
            if (!connected)
            {
                return;
            }

            _reloadCts?.Cancel();
            _reloadCts = new CancellationTokenSource();
            TryLoadFromNetwork(_reloadCts.Token).Forget();
        }

        private async UniTask TryLoadFromNetwork(CancellationToken cancellationToken)
        {
            // Unlike Initialize, this waits specifically for NetworkCache, so a config that
            // resolves to any other source keeps the reload waiting.
            await UniTask.WaitUntil(() => _s3ConfigProvider.Source == LoadSource.NetworkCache,
                cancellationToken: cancellationToken);
            await UniTask.WaitUntil(() => _apiAccessProvider.LoggedIn, cancellationToken: cancellationToken);

            UpdateUnityEditorVersion();
            TryClearTempAndCopyPreviousCatalogsToTemp();
            // Snapshot taken before loading; the old locators stay registered during the load so
            // content keeps resolving, and they are removed only after the new catalogs load.
            var previousLocators = Addressables.ResourceLocators.ToList();

            var result = await LoadCatalogs(_s3ConfigProvider.S3Config.AddressablesConfig
                .GetCatalogsCurrentPathTemplates(), cancellationToken);
            if (result.IsErr(out var ex))
            {
                Debug.LogError($"[AddressablesS3] Failed to reload: {ex}");
                Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>()
                    .Dispatch(nameof(DefaultAddressablesInitializer), ex, nameof(TryLoadFromNetwork));
                TryMoveBackPreviousCatalogsFromTemp();
            }
            else
            {
                try
                {
                    foreach (var locator in previousLocators)
                    {
                        Addressables.RemoveResourceLocator(locator);
                    }

                    Source = LoadSource.NetworkCache;
                    Debug.Log($"[AddressablesS3] Reloaded from {Source}");
                    // One successful reload is enough; later connection events do nothing.
                    _connectionSignal?.RemoveListener(OnConnection);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex2)
                {
                    Debug.LogError($"[AddressablesS3] Failed to reload: {ex2}");
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(DefaultAddressablesInitializer),
                        ex2, nameof(TryLoadFromNetwork));
                    // Puts the backed-up catalog files back in place.
                    TryMoveBackPreviousCatalogsFromTemp();
                }
            }
        }

        private static void TryClearTempAndCopyPreviousCatalogsToTemp()
        {
            // clear temp
            var tempPath = Application.persistentDataPath + "/temp";
            // The temp folder is emptied and recreated, so the File.Copy calls below never meet an
            // existing file even without overwrite.
            MightyFileHandler.DeleteDirectory(tempPath);
            Directory.CreateDirectory(tempPath);

            // path to previous catalogs
            var addressableDirPath = Application.persistentDataPath + "/com.unity.addressables/";

            // check if directory exists
            if (!Directory.Exists(addressableDirPath))
            {
                return;
            }

            // copy all files to temp
            foreach (var file in Directory.EnumerateFiles(addressableDirPath))
            {
                try
                {
                    // Errors are logged per file, so one failed copy does not stop the rest of the
                    // backup.
                    File.Copy(file, tempPath + "/" + Path.GetFileName(file));
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[AddressablesS3] Failed to move file to temp {file}: {ex}");
                }
            }
        }

        private static void TryMoveBackPreviousCatalogsFromTemp()
        {
            var tempPath = Application.persistentDataPath + "/temp";
            var addressableDirPath = Application.persistentDataPath + "/com.unity.addressables/";

            // check if temp exists
            if (!Directory.Exists(tempPath))
            {
                return;
            }

            // move all files from temp
            foreach (var file in Directory.EnumerateFiles(tempPath))
            {
                try
                {
                    var toPath = $"{addressableDirPath}/{Path.GetFileName(file)}";
                    // File.Move does not overwrite, so a downloaded file with the same name is
                    // deleted first.
                    if (File.Exists(toPath))
                    {
                        File.Delete(toPath);
                    }

                    File.Move(file, toPath);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[AddressablesS3] Failed to move back file from temp {file}: {ex}");
                }
            }
        }

        private static void UpdateUnityEditorVersion()
        {
            // The "0.0.0" default makes a first run count as a version change, which clears the
            // cache.
            var lastVersion = PlayerPrefs.GetString("Callarix.EditorVersion", "0.0.0");
            var currentVersion = Application.unityVersion;
            if (lastVersion == currentVersion)
            {
                return;
            }

            Debug.Log("[AddressablesS3] Unity version has been updated, removing cache...");
            // The new version is saved before clearing, so a failed clear is logged and not
            // retried on later runs.
            PlayerPrefs.SetString("Callarix.EditorVersion", currentVersion);
            PlayerPrefs.Save();

            try
            {
                Caching.ClearCache();
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AddressablesS3] Failed to clean cache: {ex}");
            }
        }

        private static Opt<string> GetS3KeyFromUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return Opt<string>.None();
            }

            // Example: a URL whose path is /bundles/a.bundle yields the key bundles/a.bundle; host
            // and query string are dropped.
            return uri.AbsolutePath.TrimStart('/');
        }

        private string GetSignedUrl(string publicUrl)
        {
            // Lookup uses the path key alone, so URLs that differ only in host map to the same
            // signed URL.
            if (GetS3KeyFromUrl(publicUrl).IsSome(out var s3Key) && _signedUrls.TryGetValue(s3Key, out var signedUrl))
            {
                return signedUrl;
            }

            return string.Empty;
        }

        public async UniTask<Res> PrepareSignedUrls(IList<IResourceLocation> resourceLocations, long downloadSize,
            CancellationToken cancellationToken)
        {
            _signedUrls.Clear();

            // Returns Ok with an empty map when there is nothing to download, so every remote
            // request then resolves to the empty string.
            if (resourceLocations.IsNullOrEmpty() || downloadSize == 0)
            {
                return Res.Ok();
            }

            var keys = resourceLocations.SelectMany(GetAllKeysFromInternalIds).ToList();
            // On error the map stays empty after the Clear above.
            if ((await _apiAccessProvider.GetApiAccess().SignUrls(keys, cancellationToken))
                .IsErr(out var err, out var signedUrls))
            {
                return err;
            }

            _signedUrls = signedUrls;

            return Res.Ok();
        }

        /// <summary>
        /// Recurses through dependencies depth first; keys are not deduplicated, so a bundle shared
        /// by two locations appears twice in the list sent for signing.
        /// </summary>
        private static List<string> GetAllKeysFromInternalIds(IResourceLocation resourceLocation)
        {
            var keys = new List<string>();
            if (GetS3KeyFromUrl(resourceLocation.InternalId).IsSome(out var s3Key))
            {
                keys.Add(s3Key);
            }

            if (resourceLocation.HasDependencies)
            {
                keys.AddRange(resourceLocation.Dependencies.SelectMany(GetAllKeysFromInternalIds));
            }

            return keys;
        }

        private async UniTask<Res> LoadCatalogs(IEnumerable<string> remoteCatalogPathsTemplates,
            CancellationToken cancellationToken)
        {
            // Example: the template catalogs/[platform]/catalog.json with platform Android
            // downloads catalogs/Android/catalog.json to the addressables folder as catalog.json;
            // templates with the same file name would share one destination.
            var fileUpdateConfigs = remoteCatalogPathsTemplates.Select(t =>
            {
                var source = t.Replace("[platform]", IAddressablesInitializer.GetPlatform());
                var destination = Application.persistentDataPath + "/com.unity.addressables/" +
                                  Path.GetFileName(source);
                return new FileUpdateConfig(source, destination);
            }).ToList();

            // Catalogs are loaded only after the file update as a whole reports success.
            if ((await _apiAccessProvider.GetApiAccess().UpdateFiles(fileUpdateConfigs, cancellationToken: cancellationToken)).IsErr(out var err))
            {
                return err;
            }

            try
            {
                foreach (var result in fileUpdateConfigs.Select(static (i) => Addressables.LoadContentCatalogAsync(i.LocalPath, true)))
                {
                    await result.ToUniTask(cancellationToken: cancellationToken);
                }
                // Cache validation is requested only after every catalog has loaded.
                Supyrb.Signals.Get<CacheValidationRequestSignal>().Dispatch(nameof(LoadCatalogs));
                return Res.Ok();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // The exception is converted to an error Res, so load failures reach callers as a
                // result rather than being thrown.
                return ex;
            }
        }

        public void Dispose()
        {
            // Cancelling first stops any waiting Initialize or reload before the token sources are
            // disposed.
            _initCts?.Cancel();
            _initCts?.Dispose();
            _reloadCts?.Cancel();
            _reloadCts?.Dispose();

            _connectionSignal?.RemoveListener(OnConnection);
        }
    }
}
