using System;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace Core.SceneLoader
{
    /// <summary>
    /// Loads location scenes through Addressables, one at a time. When a scene is loaded the
    /// scene-loaded signal goes out, and, when asked, the scenario controllers are told to look
    /// for the assets in it.
    /// </summary>
    public class SceneLoader : ISceneLoader
    {
        /// <summary>The start scene's addressable key, the one the addressables check looks for.</summary>
        public const string StartSceneKey = "vl66";

        private bool _loading;

        public string CurrentSceneKey { get; private set; }

        public UniTask<ICaseLoadStatus> InitStartScene() => Init(StartSceneKey, false);

        public async UniTask<ICaseLoadStatus> Init(string sceneKey, bool initAssetsInScene = true)
        {
            if (string.IsNullOrEmpty(sceneKey)) return new FailedLoadStatus("Scene key is empty", FailedLoadStatus.ErrorType.InvalidData);

            // One load at a time: a second request waits for the first one to finish.
            await UniTask.WaitWhile(() => _loading);
            _loading = true;
            try
            {
                ShowLoadingLogSignal.Send($"Loading location {sceneKey}");
                var handle = Addressables.LoadSceneAsync(sceneKey, LoadSceneMode.Single);
                await handle.ToUniTask();

                if (handle.Status != AsyncOperationStatus.Succeeded)
                {
                    var message = handle.OperationException?.Message ?? $"Scene {sceneKey} failed to load";
                    Debug.LogError($"[{nameof(SceneLoader)}] {message}");
                    return new FailedLoadStatus(message, FailedLoadStatus.ErrorType.AssetNotFound);
                }

                CurrentSceneKey = sceneKey;
                Supyrb.Signals.Get<SceneLoadedSignal>().Dispatch();
                if (initAssetsInScene)
                {
                    Supyrb.Signals.Get<SearchAssetsOnSceneSignal>().Dispatch();
                }

                return new SuccessCaseLoadStatus();
            }
            catch (OperationCanceledException)
            {
                return new FailedLoadStatus($"Loading scene {sceneKey} was cancelled", FailedLoadStatus.ErrorType.Cancelled);
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(SceneLoader)}] Failed to load scene {sceneKey}: {e}");
                return new FailedLoadStatus(e.Message, FailedLoadStatus.ErrorType.Exception);
            }
            finally
            {
                _loading = false;
            }
        }
    }
}
