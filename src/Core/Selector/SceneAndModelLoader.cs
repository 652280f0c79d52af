/*
 * Downloads and loads Addressable content for a scene and a model, reporting failures as result
 * values instead of throwing. The prefetch path looks the key up in the catalog, reads its
 * download size, and only when bytes are missing signs the URLs and downloads the dependencies.
 * The load path asks the scene loader to set up the scene, optionally behind a fade, and then
 * calls LoadModel. LoadModel asks the user to confirm the download size, signs the URLs, and
 * instantiates the model with progress shown on the loading screen. The loading screen's cancel
 * button drives the cancellation token.
 */
namespace Core.Selector
{
    using Core.Books;
    using Core.Common;
    using Core.Loading;
    using Core.Signals;
    using UnityEngine;
    using Cysharp.Threading.Tasks;
    using System;
    using System.Threading;
    using System.Collections.Generic;
    using Zenject;
    using Core.SceneLoader;
    using Core.S3;
    using Supyrb;
    using UnityEngine.AddressableAssets;
    using UnityEngine.ResourceManagement.AsyncOperations;
    using UnityEngine.ResourceManagement.ResourceLocations;
    
    using Core.DownloadConfirmer;

    public class SceneAndModelLoader : MonoBehaviour
    {
        /// <summary>
        /// Filled by Zenject. LoadModel uses loading for the title, the cancel button and the
        /// progress bar.
        /// </summary>
        [Inject] protected ILoading loading;
        [Inject] private IDownloadConfirmer _downloadConfirmer;
        [Inject] protected ISceneLoader _sceneLoader;
        [Inject] private IAddressablesInitializer _addressablesInitializer;

        /// <summary>
        /// The scene is fetched first, and a failure there returns before the model is touched.
        /// Cancellation is not caught here and reaches the caller as OperationCanceledException.
        /// </summary>
        protected async UniTask<Res> PrefetchSceneAndModel(string sceneKey, string modelKey, CancellationToken cancellationToken)
        {
            var resultScene = await PrefetchAddressableWithKey(sceneKey, cancellationToken);
            if (resultScene.IsErr(out var err)) return err;

            var resultModel = await PrefetchAddressableWithKey(modelKey, cancellationToken);
            return resultModel;
        }

        /// <summary>
        /// Returns Ok both when nothing needs downloading and when the download completes. Missing
        /// keys, signing errors and download errors come back as failed results, while cancellation
        /// is rethrown.
        /// </summary>
        protected async UniTask<Res> PrefetchAddressableWithKey(string key, CancellationToken cancellationToken)
        {
            // Stays None until a download handle exists, so the catch and finally blocks only
            // release a handle that was actually created.
            Opt<AsyncOperationHandle> downloadHandleOpt = Opt<AsyncOperationHandle>.None();
            try
            {
                var locs = await Addressables.LoadResourceLocationsAsync(key).ToUniTask(PlayerLoopTiming.Update, cancellationToken);

                // No locations means no loaded catalog knows the key. The returned string becomes
                // a failed Res.
                if (((ICollection<IResourceLocation>)locs).Count == 0)
                {
                    return $"Addressable with key {key} not found in catalog";
                }

                var sizeInBackground = await Addressables.GetDownloadSizeAsync(key).ToUniTask(PlayerLoopTiming.Update, cancellationToken);

                // A size of 0 means every dependency is already cached, so signing and downloading
                // are skipped and the method reports Ok.
                if (sizeInBackground > 0)
                {
                    // The URLs must be signed for these exact locations before the download
                    // starts, or the download is never attempted.
                    var resEncrypted = await _addressablesInitializer.PrepareSignedUrls(locs, sizeInBackground, cancellationToken);
                    if (resEncrypted.IsErr(out var err))
                    {
                        return $"Failed to sign urls for addressable with key {key}: {err}";
                    }

                    // autoReleaseHandle is false so the handle stays valid after the await and
                    // OperationException can still be read. The finally block releases it.
                    var handle = Addressables.DownloadDependenciesAsync(key, autoReleaseHandle: false);
                    downloadHandleOpt = handle;

                    await handle.ToUniTask(PlayerLoopTiming.Update, cancellationToken);
                    if (handle.OperationException != null)
                        return $"Failed to load addressable with key {key}: {handle.OperationException}";
                }
                return Res.Ok();
            }
            catch (OperationCanceledException)
            {
                if (downloadHandleOpt.IsSome(out var s)) Addressables.ReleaseInstance(s);
                throw;
            }
            finally
            {
                // Runs on success, failure and cancellation alike. The IsValid check skips a
                // handle that is no longer valid.
                if (downloadHandleOpt.IsSome(out var heldHandle) && heldHandle.IsValid()) Addressables.Release(heldHandle);
            }
        }

        /// <summary>
        /// Optional injection: without a blackout service, useFade has no effect.
        /// </summary>
        [Inject(Optional = true)] private Core.Blackout.IBlackout _blackout;

        /// <summary>
        /// Exceptions from the scene or the model are reported on the signal and turned into a
        /// failed status, so callers only get a status back. With useFade the screen fades to black
        /// while the scene is swapped and clears once the swap has ended.
        /// </summary>
        protected async UniTask<IModelLoadStatus> LoadSceneAndModel(string sceneKey, string modelKey, bool initAssetsInScene = true, Action<GameObject> onModelDownloaded = null, bool useFade = false)
        {
            try
            {
                Debug.Log($"[SceneAndModelLoader] Loading Location");

                // fade is null unless both useFade is set and a blackout service exists. Otherwise
                // it is fired in the finally block below, so the fade ends even when Init throws.
                var fade = useFade && _blackout != null ? await _blackout.ShowAndGetHideTask() : null;
                ICaseLoadStatus sceneLoadStatus;
                try
                {
                    sceneLoadStatus = await _sceneLoader.Init(sceneKey, initAssetsInScene);
                }
                finally
                {
                    fade?.FireOperation();
                }

                // Only a FailedLoadStatus stops the flow here. Any other scene status proceeds to
                // the model load.
                if (sceneLoadStatus is FailedLoadStatus failed)
                {
                    return failed;
                }

                Debug.Log($"[SceneAndModelLoader] Loading Model");

                var loadModelResult = await LoadModel(modelKey, onModelDownloaded);

                return loadModelResult;
            }
            catch (Exception e)
            {
                Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(SceneAndModelLoader), e, nameof(LoadSceneAndModel));
                return new FailedLoadStatus(e.Message);
            }
        }

        /// <summary>
        /// Unlike the prefetch path, cancellation here is never thrown. Declining the size prompt
        /// and pressing the loading screen's cancel button both return a Cancelled
        /// FailedLoadStatus.
        /// </summary>
        public async UniTask<IModelLoadStatus> LoadModel(string key, Action<GameObject> onModelDownloaded = null)
        {
            ShowLoadingLogSignal.Send("Verifying content data");
            var locs = await Addressables.LoadResourceLocationsAsync(key).ToUniTask(PlayerLoopTiming.Update);
            if (((ICollection<IResourceLocation>)locs).Count == 0)
            {
                Debug.LogError("[SceneAndModelLaoder] LoadModel: no resource locations found");
                return new FailedLoadStatus($"Addressable with key {key} not found in catalog");
            }

            ShowLoadingLogSignal.Send("Verifying content size");
            var size = await Addressables.GetDownloadSizeAsync(key).ToUniTask(PlayerLoopTiming.Update);

            _downloadConfirmer.ShowLoadingToggle(true);
            if (size > 0)
            {
                // The prompt appears only when bytes are missing. For example, a size of 0 skips
                // it and loading goes straight on.
                var shouldContinue = await _downloadConfirmer.Confirm(size);
                if (!shouldContinue)
                {
                    return new FailedLoadStatus(string.Empty, FailedLoadStatus.ErrorType.Cancelled);
                }
            }

            // This source is only cancelled by the loading screen's cancel button registered
            // below, which makes signing and instantiation abortable.
            var cts = new CancellationTokenSource();

            ShowLoadingLogSignal.Send("Loading graphics data");
            loading.SetTitle(TextData.Get(84));
            loading.SetCancelButton(cts.Cancel);

            try
            {
                var resEncrypted = await _addressablesInitializer.PrepareSignedUrls(locs, size, cts.Token);
                if (resEncrypted.IsErr(out var err))
                {
                    Debug.LogError("[SceneAndModelLoader] LoadModel failed to sign urls: " + err);
                    return new FailedLoadStatus($"Failed to sign urls for addressable with key {key}");
                }
            }
            catch (OperationCanceledException)
            {
                Debug.Log($"===> SceneAndModelLoader CANCELLED");
                return new FailedLoadStatus("", FailedLoadStatus.ErrorType.Cancelled);
            }

            // Instantiation starts immediately and pulls any missing dependencies. The handle is
            // awaited below so cancellation and progress can be tied to it.
            var response = Addressables.InstantiateAsync(key);

            GameObject model;
            try
            {
                // Each progress report passes the fraction along with the total download size to
                // the loading screen.
                var modelResult = await response.ToUniTask(PlayerLoopTiming.Update, new Progress<float>(percentage =>
                {
                    loading.SetProgress(percentage, size);
                }), cts.Token);

                model = modelResult;

                // An exception on the handle is dispatched on the signal as well as logged, and is
                // then turned into a failed status.
                if (response.OperationException != null)
                {
                    Debug.LogError("[SceneAndModelLoader] LoadModel: handle has exception");
                    Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(SceneAndModelLoader), response.OperationException, nameof(LoadModel));

                    return new FailedLoadStatus($"Failed to load addressable with key {key}");
                }

                if (model == null)
                {
                    Debug.LogError("[SceneAndModelLaoder] LoadModel: model is empty");
                    return new FailedLoadStatus($"Failed to load addressable with key {key}");
                }

                // The callback sees the model only after both the exception check and the null
                // check have passed.
                onModelDownloaded?.Invoke(model);

                // Still tied to the cancel token, so a cancel during this frame lands in the catch
                // below and releases the already created instance.
                await UniTask.NextFrame(cts.Token);
                ShowLoadingLogSignal.Send("Loading done");
                return new SuccessModelLoadStatus(model);
            }
            catch (OperationCanceledException)
            {
                // Releasing the instance frees what InstantiateAsync loaded or created before the
                // cancel.
                Addressables.ReleaseInstance(response);
                Debug.Log($"===> SceneAndModelLoader CANCELLED");
                return new FailedLoadStatus("", FailedLoadStatus.ErrorType.Cancelled);
            }
        }
    }
}
