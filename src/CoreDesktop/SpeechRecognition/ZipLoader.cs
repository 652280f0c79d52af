/*
 * Installs or refreshes a speech-recognition language pack in the app's persistent data folder by
 * downloading and unpacking a zip archive, asking the user first. If the unpacked folder already
 * exists, it asks the remote for updates and stops early when none are listed; otherwise it goes
 * straight to the prompt. After the user agrees, the old folder is removed and update info is
 * fetched if still missing. The zip is then downloaded with progress shown in the loading UI,
 * extracted beside the folder and deleted. Failures return the string codes described in the
 * summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core.Api.Files.Download;
using Core.Common;
using Core.Loading;
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using UnityEngine;
using Supyrb;
using Core.Signals;

namespace CoreDesktop.SpeechRecognition
{
    public static class ZipLoader
    {
        /// <summary>
        /// Returns Ok when nothing needs updating or the user declines. Returns "401" when update
        /// info can't be fetched and "402" when the download fails or the remote holds no pack.
        /// </summary>
        public static async UniTask<Res> Load(string unzippedFolderName, ILoading loading, Opt<ApiAccess> accessOpt, System.Threading.CancellationToken cancellationToken)
        {
            loading.SetTitle(Core.Books.TextData.Get(8));

            var folderPath = Application.persistentDataPath + "/Resources/SpeechRecognition";
            // Example: with unzippedFolderName "en", the pack folder is
            // .../Resources/SpeechRecognition/en and the zip is
            // .../Resources/SpeechRecognition/en.zip.
            var unzippedFolderPath = folderPath + "/" + unzippedFolderName;
            var localZipFilePath = unzippedFolderPath + ".zip";

            //make sure directory exist
            DirectoryPath.CheckDirectory(folderPath);

            // Remote path of the archive, paired with the local zip path in a single
            // FileUpdateConfig.
            var resourcePath = "Resourses/SpeechRecognition/" + unzippedFolderName + ".zip";

            // Install prompt by default. It is replaced by the update prompt when an existing pack
            // turns out to be outdated.
            var message = Core.Books.TextData.Get(624);

            List<FileUpdateConfig> configs =
                new()
                {
                    new FileUpdateConfig(resourcePath, localZipFilePath)
                };


            // Stays null on a first install, which tells the later step to fetch update info only
            // after the user agrees.
            BatchFileLoadResult? result = null;
            if (Directory.Exists(unzippedFolderPath))
            {
                //has previous language pack, check if update is available

                //get update info
                var updateInfoResult = await BatchFileUpdater.CheckUpdate(accessOpt, configs, cancellationToken);
                if (updateInfoResult.IsErr(out var updateInfoError, out result))
                {
                    Debug.LogError($"[ZipLoader] Failed to get update info: {updateInfoError}");
                    return "401";
                }

                // An empty batch means the local copy is current, so no prompt is shown.
                if (result.Batch.Count == 0)
                {
                    return Res.Ok();
                }

                message = Core.Books.TextData.Get(625);
            }

            // Null until one of the two dialog callbacks fires; the wait below polls for that.
            Box<bool>? answer = null;

            Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(message, () => { answer = new Box<bool>(true); }, () => { answer = new Box<bool>(false); }));

            await UniTask.WaitWhile(() => answer == null, cancellationToken: cancellationToken);

            // Declining is not an error, so the caller gets Ok.
            if (answer.value == false)
            {
                return Res.Ok();
            }

            //delete to refresh
            var deleteResult = await MightyFileHandler.TryOperation5TimesAsync(() =>
            {
                // On a first install the folder is absent, so this delete reports an error that is
                // only logged below.
                Directory.Delete(unzippedFolderPath, recursive: true);
            }, cancellationToken);

            if (deleteResult.IsErr(out var deleteException))
            {
                Debug.Log($"[ZipLoader] Failed to delete previous language pack, try to continue. Error: {deleteException}");
            }

            //get update info again
            if (result == null)
            {
                // Reached only on a first install, because the earlier branch has already filled
                // result.
                var updateInfoResult = await BatchFileUpdater.CheckUpdate(accessOpt, configs, cancellationToken);
                if (updateInfoResult.IsErr(out var updateInfoError, out result))
                {
                    Debug.LogError($"[ZipLoader] Failed to get update info: {updateInfoError}");
                    return "401";
                }
            }

            // Update
            var downloadResult = await BatchFileUpdater.DownloadUpdate(
                result,
                configs,
                MediaBatchFileUpdater.MediaBatchFileDownloadConfigGenerator,
                (config) =>
                {
                    // Each downloaded file is reported to the debug log and to the loading log
                    // signal.
                    MediaBatchFileUpdater.MediaFileDownloadedHandlerWithReporter(config, (rp) =>
                    {
                        Debug.Log(">>>> Loaded " + rp);
                        ShowLoadingLogSignal.Send($"\"{rp}\" loaded");
                    });
                },
                (percent) => loading.SetProgress("", percent),
                cancellationToken
            );

            // A pack the remote doesn't hold is left out of the batch, so its download brings nothing.
            if (downloadResult.IsErr(out var downloadErr) || !File.Exists(localZipFilePath))
            {
                // downloadErr is null when the download succeeded but produced no zip, so the
                // message falls back to naming the missing remote path.
                Debug.LogError($"[ZipLoader] Failed to download language pack: {downloadErr?.ToString() ?? resourcePath + " is not on the remote"}");

                // Removes any partial zip so the next attempt starts clean.
                var deleteResult2 = await MightyFileHandler.TryOperation5TimesAsync(() => { File.Delete(localZipFilePath); }, cancellationToken);
                if (deleteResult2.IsErr(out var deleteException2))
                {
                    Debug.Log($"[ZipLoader] Failed to delete failed download. Error: {deleteException2}");
                }

                return "402";
            }

            // The stream stays open for the whole extraction and is closed only after it
            // completes.
            var fileStream = File.OpenRead(localZipFilePath);
            var zipFile = ZipFile.Read(fileStream);

            var done = new Box<bool>(false);

            zipFile.ExtractProgress += (c, e) =>
            {
                // Extracting_AfterExtractAll is the final progress event, so the flag marks that
                // every entry has been written.
                if (e.EventType == ZipProgressEventType.Extracting_AfterExtractAll)
                {
                    done.value = true;
                }
            };

            // Entries go into the shared SpeechRecognition folder, not into unzippedFolderName, so
            // the archive's own paths decide where the pack lands.
            zipFile.ExtractAll(folderPath);

            await UniTask.WaitUntil(() => done.value, cancellationToken: cancellationToken);

            // Closed before the delete below, which can fail on Windows while the file is still
            // open.
            zipFile.Dispose();
            fileStream.Dispose();

            //Delete zip file
            try
            {
                // A leftover zip is only logged. The extracted pack is already in place, so Ok is
                // still returned.
                File.Delete(localZipFilePath);
            }
            catch (Exception e)
            {
                Debug.Log($"[ZipLoader] Failed to delete zip file: {e}");
            }

            return Res.Ok();
        }
    }
}
