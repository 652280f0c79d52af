/*
 * Prunes the per-language list of downloaded cases to those whose addressable content is fully in
 * the local cache, and wipes both the list and the cache on request. The constructor subscribes to
 * the validation and reset signals. Dispose unsubscribes and cancels any running validation. Each
 * run is wrapped in the began and finish signals, so listeners can hold the UI meanwhile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Core.Books.V2;
using Core.Common;
using Core.S3;
using Core.Selector;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Zenject;

namespace Core.Bootstrap
{
    using Signals = Supyrb.Signals;

    /// <summary>
    /// Keeps the list of downloaded cases true to the content cache. On request (a new catalog)
    /// every listed scenario is checked: one whose location or model would have to be downloaded
    /// again is dropped from the list. A reset request empties the list and the content cache.
    /// </summary>
    public class CacheValidator : IDisposable
    {
        private readonly Language _language;
        private readonly DbRef _dbRef;
        private readonly DiContainer _container;
        private readonly CacheValidationRequestSignal _validationRequestSignal;
        private readonly CacheResetRequestSignal _resetRequestSignal;
        /// <summary>
        /// One source for the validator's whole lifetime; only Dispose cancels it, which ends any
        /// wait or download-size query in progress.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Set while a validation runs; a request arriving meanwhile is dropped, not queued.
        /// </summary>
        private bool _running;

        // The installer creates the validator before the addressables are bound, so they are
        // looked up when a validation runs.
        public CacheValidator(Language language, DbRef dbRef, DiContainer container)
        {
            _language = language;
            _dbRef = dbRef;
            _container = container;
            Signals.Get(out _validationRequestSignal);
            _validationRequestSignal.AddListener(OnValidationRequest);
            Signals.Get(out _resetRequestSignal);
            _resetRequestSignal.AddListener(OnResetRequest);
        }

        private void OnValidationRequest() => Validate(_cts.Token).Forget();

        private void OnResetRequest()
        {
            Signals.Get<CacheValidationBeganSignal>().Dispatch();
            try
            {
                var statuses = DirectoryPath.Statuses;
                if (Directory.Exists(statuses))
                {
                    // Only the case-list files matching this pattern are deleted; other status
                    // files in the folder stay.
                    foreach (var file in Directory.GetFiles(statuses, "CachedCases_*.json")) File.Delete(file);
                }

                // Clears Unity's asset bundle cache, so every case must be downloaded again.
                Caching.ClearCache();
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(CacheValidator)}] Cache reset failed: {e.Message}");
            }

            // Reached after a caught failure too, so listeners of the began signal are released in
            // every case.
            Signals.Get<CacheValidationFinishSignal>().Dispatch();
        }

        private async UniTaskVoid Validate(CancellationToken token)
        {
            // Returns before the began signal, so an overlapping request adds no extra signal
            // pair.
            if (_running) return;
            _running = true;
            Signals.Get<CacheValidationBeganSignal>().Dispatch();
            try
            {
                // The current language and the scenario list must be loaded before any cached id
                // can be matched.
                await UniTask.WaitUntil(() => _language.CurrentLanguage != null && _dbRef.Ready, cancellationToken: token);
                var addressables = _container.Resolve<IAddressablesInitializer>();
                await UniTask.WaitWhile(() => addressables.Source == LoadSource.Waiting, cancellationToken: token);

                var language = _language.CurrentLanguage;
                var cached = CaseCache.GetCachedScenarios(language);
                var valid = new List<string>();
                foreach (var id in cached)
                {
                    // An id no longer in the scenario list counts as invalid and is dropped.
                    var scenario = _dbRef.ScenarioSelectorDataList.FirstOrDefault(s => s.id == id);
                    // && short-circuits, so the model key is queried only when the location is
                    // fully cached.
                    if (scenario != null && await IsCached(scenario.GetLocationKey(), token) && await IsCached(scenario.GetModelKey(), token))
                    {
                        valid.Add(id);
                    }
                }

                // With 5 ids listed and 3 valid, the log says "2 cached case(s)" and the list is
                // rewritten with those 3 ids.
                if (valid.Count != cached.Count)
                {
                    Debug.Log($"[{nameof(CacheValidator)}] {cached.Count - valid.Count} cached case(s) are no longer complete");
                    var listPath = CaseCache.GetPath(language);
                    // Courses are read before the list file is deleted and are added back
                    // afterwards, so only scenarios are pruned.
                    var courses = CaseCache.GetCachedCourses(language);
                    if (File.Exists(listPath)) File.Delete(listPath);
                    foreach (var id in valid) CaseCache.AddCachedScenario(id, language, false);
                    foreach (var id in courses) CaseCache.AddCachedCourse(id, language, false);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the run without the finish signal; finally still clears
                // _running.
                return;
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(CacheValidator)}] Validation failed: {e.Message}");
            }
            finally
            {
                _running = false;
            }

            Signals.Get<CacheValidationFinishSignal>().Dispatch();
        }

        /// <summary>Cached when nothing is left to download for the key.</summary>
        private static async UniTask<bool> IsCached(string key, CancellationToken token)
        {
            if (string.IsNullOrEmpty(key)) return false;
            var locations = await Addressables.LoadResourceLocationsAsync(key).ToUniTask(cancellationToken: token);
            // No locations means the loaded catalog does not know the key.
            if (locations == null || locations.Count == 0) return false;
            var size = await Addressables.GetDownloadSizeAsync(key).ToUniTask(cancellationToken: token);
            // A download size of zero means every bundle behind the key is already cached.
            return size == 0;
        }

        public void Dispose()
        {
            _cts.Cancel();
            _validationRequestSignal?.RemoveListener(OnValidationRequest);
            _resetRequestSignal?.RemoveListener(OnResetRequest);
        }
    }
}
