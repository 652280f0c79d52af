/*
 * Downloads and instantiates Addressables content for a scene and a model. The prefetch path runs
 * PrefetchAddressableWithKey for the scene and then the model, stopping at the first error. Each
 * step checks the catalog and the download size, signs URLs through the injected initializer, and
 * downloads dependencies without instantiating anything, reporting failures as Res. The load path
 * initializes the scene through the scene loader and then calls LoadModel, which asks the user to
 * confirm any nonzero download, signs URLs and instantiates the model, with progress and
 * cancellation driven by the loading screen. The injected fields must be filled by Zenject before
 * any method is called.
 */
using System;
using System.Threading;
using Core.Books;
using Core.Common;
using Core.DownloadConfirmer;
using Core.Loading;
using Core.Prefetch;
using Core.S3;
using Core.SceneLoader;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using Zenject;

namespace Core.Selector
{
    // Downloading things
    public class SceneAndModelLoaderNonMonobehavior
    {
        /// <summary>
        /// Loading screen that LoadModel uses for its title, cancel button and progress.
        /// </summary>
        [Inject] protected ILoading Loading;
        [Inject] private IDownloadConfirmer _downloadConfirmer;
        [Inject] protected ISceneLoader SceneLoader;
        [Inject] private IAddressablesInitializer _addressablesInitializer;

        /// <summary>
        /// The scene is prefetched first; if that fails, the model key is never tried and the
        /// scene's error is returned unchanged.
        /// </summary>
        protected async UniTask<Res> PrefetchSceneAndModel(
            string sceneKey,
            string modelKey,
            CancellationToken cancellationToken)
        {
            var res = await PrefetchAddressableWithKey(
                sceneKey,
                cancellationToken);
            if (res.IsErr(out var e))
            {
                return e;
            }

            var r = await PrefetchAddressableWithKey(modelKey, cancellationToken);
            return r;
        }

        protected async UniTask<Res> PrefetchAddressableWithKey(
            string key,
            CancellationToken cancellationToken)
        {
            // Stays None until DownloadDependenciesAsync starts, so the catch and finally blocks
            // only touch a handle that was actually created.
            Opt<AsyncOperationHandle> assetHandleOpt = Opt<AsyncOperationHandle>.None();

            try
            {
                var resourceLocations = await Addressables
                    .LoadResourceLocationsAsync(key)
                    .ToUniTask(cancellationToken: cancellationToken);

                // An empty location list means the key is not in the loaded catalog, and this is
                // reported as an error rather than as nothing to download.
                if (resourceLocations.Count == 0)
                {
                    // The string messages returned here become the Res through its implicit
                    // conversion from string.
                    return $"Addressable with key {key} not found in catalog";
                }

                var size = await Addressables
                    .GetDownloadSizeAsync(key)
                    .ToUniTask(cancellationToken: cancellationToken);

                // A size of zero means the content is already cached, so no signing or download
                // happens and the call succeeds.
                if (size <= 0)
                {
                    return Res.Ok();
                }

                var signedUrlResult = await _addressablesInitializer.PrepareSignedUrls(
                    resourceLocations,
                    size,
                    cancellationToken);
                if (signedUrlResult.IsErr(out var e))
                {
                    return $"Failed to sign urls for addressable with key {key}: {e}";
                }

                // autoReleaseHandle is false so the handle stays alive after completion and
                // OperationException can still be read below; the finally block releases it.
                var handle = Addressables.DownloadDependenciesAsync(key, autoReleaseHandle: false);
                assetHandleOpt = handle;
                await handle.ToUniTask(cancellationToken: cancellationToken);
                if (handle.OperationException != null)
                {
                    return $"Failed to load addressable with key {key}: {handle.OperationException}";
                }

                return Res.Ok();
            }
            catch (OperationCanceledException)
            {
                // Release the handle if it exists
                if (assetHandleOpt.IsSome(out var h))
                {
                    // A cancelled download releases the handle and rethrows, so callers see the
                    // cancellation itself rather than a Res.
                    Addressables.ReleaseInstance(h);
                }

                throw;
            }
            finally
            {
                // Runs after success, error and cancellation alike; the IsValid check skips a
                // handle that is no longer valid.
                if (assetHandleOpt.IsSome(out var heldHandle) && heldHandle.IsValid())
                {
                    Addressables.Release(heldHandle);
                }
            }
        }

        /// <summary>
        /// The scene load must finish before the model load starts. An exception thrown by either
        /// is dispatched as ExceptionInNetworkModulesSignal and returned as a FailedLoadStatus
        /// carrying its message, while failures LoadModel reports itself are passed through as
        /// returned.
        /// </summary>
        protected async UniTask<IModelLoadStatus> LoadSceneAndModel(
            string sceneKey,
            string modelKey,
            bool initAssetsInScene = true,
            Action<GameObject> onModelDownloaded = null
        )
        {
            try
            {
                Debug.Log("[SceneAndModelLoader] Loading Location");
                // Only a FailedLoadStatus stops the load; any other status makes the as-cast yield
                // null and counts as success.
                var failedSceneLoadState = await SceneLoader.Init(sceneKey, initAssetsInScene) as FailedLoadStatus;
                if (failedSceneLoadState != null)
                {
                    return failedSceneLoadState;
                }

                Debug.Log("[SceneAndModelLoader] Loading Model");
                return await LoadModel(modelKey, onModelDownloaded);
            }
            catch (Exception e)
            {
                Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>()
                    .Dispatch("SceneAndModelLoader", e, nameof(LoadSceneAndModel));
                return new FailedLoadStatus(e.Message);
            }
        }

        /// <summary>
        /// Takes no caller token. It creates its own CancellationTokenSource tied to the loading
        /// screen's cancel button and reports every outcome as a load status instead of a Res.
        /// </summary>
        public async UniTask<IModelLoadStatus> LoadModel(
            string key,
            Action<GameObject> onModelDownloaded = null)
        {
            ShowLoadingLogSignal.Send("Verifying content data");
            var resourceLocations = await Addressables
                .LoadResourceLocationsAsync(key)
                .ToUniTask();

            if (resourceLocations.Count == 0)
            {
                Debug.LogError("[SceneAndModelLaoder] LoadModel: no resource locations found");
                return new FailedLoadStatus($"Addressable with key {key} not found in catalog");
            }

            ShowLoadingLogSignal.Send("Verifying content size");
            var size = await Addressables
                 .GetDownloadSizeAsync(key)
                 .ToUniTask();

            _downloadConfirmer.ShowLoadingToggle(true);

            // Confirmation is only requested for a nonzero download: a size of 0 skips the prompt,
            // while a declined prompt returns Cancelled with an empty message.
            if (size > 0)
            {
                var confirmed = await _downloadConfirmer.Confirm(size);
                if (!confirmed)
                {
                    return new FailedLoadStatus(string.Empty, FailedLoadStatus.ErrorType.Cancelled);
                }
            }

            var cancellationTokenSource = new CancellationTokenSource();
            ShowLoadingLogSignal.Send("Loading graphics data");
            Loading.SetTitle(TextData.Get(84));
            // From this point the cancel button cancels both URL signing and instantiation,
            // because both use this source's token.
            Loading.SetCancelButton(cancellationTokenSource.Cancel);

            // Signing can be cancelled through the same button.
            try
            {
                var signedUrlResult = await _addressablesInitializer.PrepareSignedUrls(
                    resourceLocations,
                    size,
                    cancellationTokenSource.Token);
                if (signedUrlResult.IsErr(out var e))
                {
                    Debug.LogError($"[SceneAndModelLoader] LoadModel failed to sign urls: {e}");
                    return new FailedLoadStatus($"Failed to sign urls for addressable with key {key}");
                }
            }
            catch (OperationCanceledException)
            {
                // Cancelling during signing returns before any instantiate handle exists, so there
                // is nothing to release.
                Debug.Log("===> SceneAndModelLoader CANCELLED");
                return new FailedLoadStatus(
                    string.Empty,
                    FailedLoadStatus.ErrorType.Cancelled);
            }

            // The instantiate operation also fetches whatever is not cached, and its progress is
            // forwarded to the loading screen together with the total size.
            var handle = Addressables.InstantiateAsync(key);

            try
            {
                // Wait for the operation to finish
                var model = await handle
                    .ToUniTask(
                        progress: new Progress<float>(percentage => { Loading.SetProgress(percentage, size); }),
                        cancellationToken: cancellationTokenSource.Token);

                // A completed handle can still carry an exception, which is logged, dispatched as
                // a signal and returned as a generic failure.
                if (handle.OperationException != null)
                {
                    Debug.LogError("[SceneAndModelLoader] LoadModel: handle has exception");
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>()
                        .Dispatch("SceneAndModelLoader", handle.OperationException, nameof(LoadModel));
                    return new FailedLoadStatus($"Failed to load addressable with key {key}");
                }

                if (model == null)
                {
                    Debug.LogError("[SceneAndModelLaoder] LoadModel: model is empty");
                    return new FailedLoadStatus($"Failed to load addressable with key {key}");
                }

                // The callback only receives a non-null model and runs before the extra frame
                // wait.
                onModelDownloaded?.Invoke(model);

                // The frame wait uses the same token, so pressing cancel here still lands in the
                // catch below and releases the instance.
                await UniTask.NextFrame(cancellationTokenSource.Token);
                ShowLoadingLogSignal.Send("Loading done");
                return new SuccessModelLoadStatus(model);
            }
            catch (OperationCanceledException)
            {
                // Releases the instance started by InstantiateAsync before reporting Cancelled
                // with an empty message.
                Addressables.ReleaseInstance(handle);
                // handle cancellation here
                Debug.Log("===> SceneAndModelLoader CANCELLED");
                return new FailedLoadStatus(
                    string.Empty,
                    FailedLoadStatus.ErrorType.Cancelled);
            }
        }
    }
}
