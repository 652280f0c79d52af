/*
 * Fetches a JPEG preview for an item id and one of three content types, keeping a copy in the
 * local previews directory and refreshing it from a remote directory URL read from title data.
 * ShowPreview pushes images through a callback: first the default texture, then the cached file,
 * then the file again if a newer one was downloaded. GetPreview awaits one texture, trying the
 * download first and falling back to the default. Both paths refresh the file by checking a
 * one-file batch and downloading only when that batch is non-empty. Each ShowPreview call cancels
 * the token of the one before it through the shared _showCts.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using Core.Api.Files.Download;
using Core.Common;
using Core.PF;
using Core.PF.TitleData;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Core.Preview
{
    [UsedImplicitly]
    public class PreviewDownloader : IDisposable
    {
        private readonly PlayfabTitleData _titleData;
        private readonly PlayfabService _playfabService;
        /// <summary>
        /// Token source for the latest ShowPreview request; the next call cancels it before
        /// replacing it, so the older request's pending loads get a cancelled token.
        /// </summary>
        private CancellationTokenSource _showCts;
        private Texture2D _defaultPreview;

        /// <summary>
        /// Loaded from Resources on first access and kept in the field; if the load yields null,
        /// the ??= runs it again on the next access.
        /// </summary>
        public Texture2D DefaultPreview => _defaultPreview ??= GetDefaultPreview();

        public PreviewDownloader(PlayfabTitleData titleData, PlayfabService playfabService)
        {
            _titleData = titleData;
            _playfabService = playfabService;
        }

        public void Dispose()
        {
            _showCts?.Dispose();
        }

        public void ShowPreview(string id, int type, Action<Texture2D> callback)
        {
            // The default texture is delivered at once so the caller has something to draw while
            // loading, so the callback can fire up to three times per call.
            callback?.Invoke(DefaultPreview);
            _showCts?.Cancel();
            _showCts = new CancellationTokenSource();
            // Not awaited here; results reach the caller only through the callback.
            ShowPreviewTask(id, type, callback, _showCts.Token).Forget();
        }
        public async UniTask<Texture2D> GetPreview(string id, int type, CancellationToken cancellationToken)
        {
            // 0, 1 and 2 select the config key; any other type logs an error and returns the
            // default texture.
            var key = type switch
            {
                0 => "ScenarioPreview",
                1 => "CoursePreview",
                2 => "FlashCardsPreview",
                _ => null
            };
            if (string.IsNullOrWhiteSpace(key))
            {
                Debug.LogError($"[{nameof(PreviewDownloader)}] Missing s3PathBookConfigKey, unknown type {type}");
                return DefaultPreview;
            }
            // The TryGetValue result is ignored, so a missing key leaves previewDirUrl null, and
            // string.Join treats null as empty.
            _titleData.S3Config.BooksConfig.GetBooksCurrentPath().TryGetValue(key, out var previewDirUrl);

            // For id "42", fileName is "42.jpg" and url becomes the directory URL followed by
            // "/42.jpg".
            var fileName = $"{id}{".jpg"}";
            var localPath = UnixPath.Combine(DirectoryPath.Previews, fileName);
            var url = string.Join('/', previewDirUrl, fileName);
            // A failed update only logs, because LoadPreview still reads whatever file is already
            // on disk.
            var updateResult = await UpdatePreviewFile(_playfabService.GetApiAccess(), new FileUpdateConfig(url, localPath), cancellationToken);
            if (updateResult.IsErr(out var exception))
            {
                Debug.Log($"[{nameof(PreviewDownloader)}] Failed to update preview, will try use cached file. Error: {exception}");
            }
            var preview = await LoadPreview(localPath, cancellationToken);

            return preview;
        }

        private async UniTaskVoid ShowPreviewTask(string id, int type, Action<Texture2D> callback, CancellationToken cancellationToken)
        {
            var key =
                type switch
                {
                    0 => "ScenarioPreview",
                    1 => "CoursePreview",
                    2 => "FlashCardsPreview",
                    _ => null
                };
            if (string.IsNullOrWhiteSpace(key))
            {
                Debug.LogError($"[{nameof(PreviewDownloader)}] Missing s3PathBookConfigKey, unknown type {type}");
                return;
            }
            _titleData.S3Config.BooksConfig.GetBooksCurrentPath().TryGetValue(key, out var previewDirUrl);

            var fileName = $"{id}{".jpg"}";
            var localPath = UnixPath.Combine(DirectoryPath.Previews, fileName);

            // The cached copy is shown before the network check, so a stale image appears quickly.
            await LoadPreview(localPath, callback, cancellationToken);

            var url = string.Join('/', previewDirUrl, fileName);
            var updateResult = await UpdatePreviewFile(_playfabService.GetApiAccess(), new FileUpdateConfig(url, localPath), cancellationToken);
            // isPreviewUpdate is false when the check found nothing to download, so the unchanged
            // file is not loaded a second time.
            if (updateResult.IsErr(out var exception, out var isPreviewUpdate))
            {
                Debug.Log($"[{nameof(PreviewDownloader)}] Failed to update preview, will try use cached file. Error: {exception}");
                return;
            }

            if (isPreviewUpdate == false)
            {
                return;
            }

            await LoadPreview(localPath, callback, cancellationToken);
        }

        private static Texture2D GetDefaultPreview()
        {
            return Resources.Load<Texture2D>("Preview/evlefen_prpeview");
        }
        
        /// <summary>
        /// Returns false when the batch reports no changes, true after a successful download, and
        /// the error from either step otherwise.
        /// </summary>
        private static async UniTask<Res<bool>> UpdatePreviewFile(Opt<ApiAccess> access, FileUpdateConfig config, CancellationToken cancellationToken)
        {
            // The batch updater works on lists, so the single config is wrapped in a list, and the
            // same list is passed to the download step.
            var configs = new List<FileUpdateConfig> {config};
            var checkBatchRes = await BatchFileUpdater.CheckUpdate(access, configs, cancellationToken);
            if (checkBatchRes.IsErr(out var e, out var messageBatchLoadResult))
            {
                return e;
            }

            if (messageBatchLoadResult.Batch.Count == 0)
            {
                return false;
            }

            var downloadRes = await BatchFileUpdater.DownloadUpdate(
                messageBatchLoadResult,
                configs,
                MediaBatchFileUpdater.MediaBatchFileDownloadConfigGenerator,
                MediaBatchFileUpdater.MediaFileDownloadedHandler,
                cancellationToken: cancellationToken);
            
            return downloadRes.IsErr(out var error) ? (Res<bool>)error : true;
        }

        /// <summary>
        /// If the file is missing or fails to load, the callback is not invoked, so the texture
        /// shown before stays on screen.
        /// </summary>
        private static async UniTask LoadPreview(string localPath, Action<Texture2D> callback, CancellationToken cancellationToken)
        {
            if (File.Exists(localPath))
            {

                var loadTexture = await new DefaultMediaLoader().LoadTexture2D(localPath, cancellationToken);
                if (loadTexture.IsErr(out var exception, out var texture))
                {
                    Debug.LogError($"[{nameof(PreviewDownloader)}] Failed to load texture. Error: {exception}");
                    return;
                }
                callback?.Invoke(texture);
            }
        }

        /// <summary>
        /// Instance method because both fallbacks, a missing file and a failed load, return
        /// DefaultPreview.
        /// </summary>
        private async UniTask<Texture2D> LoadPreview(string localPath, CancellationToken cancellationToken)
        {
            Texture2D res = default;
            if (File.Exists(localPath))
            {

                var loadTexture = await new DefaultMediaLoader().LoadTexture2D(localPath, cancellationToken);
                if (loadTexture.IsErr(out var exception, out var texture))
                {
                    Debug.LogError($"[{nameof(PreviewDownloader)}] Failed to load texture. Error: {exception}");
                    res = DefaultPreview;
                }
                else
                {
                    res = texture;
                }
            }
            else
            {
                res = DefaultPreview;
            }

            return res;
        }
    }
}
