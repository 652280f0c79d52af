/*
 * Downloads a list of files over HTTP and stores each one at its local path, reporting per-file
 * completion and overall progress. Download drops configs that share a LocalPath, wraps each
 * remaining one in a deferred DownloadFile call, and hands them to a batch runner; any runner
 * error becomes the single result. DownloadFile fetches the body into memory and lets the config
 * subclass write a temp file. It then backs up any existing file and replaces that file with the
 * temp copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using UnityEngine.Networking;

namespace Core.Api.Files.Download
{
    public static class BatchFileDownloader
    {
        /// <summary>
        /// Called for each file only after it has been saved at its final path.
        /// </summary>
        public delegate void FileDownloadedHandler(BatchFileDownloadConfig downloadedConfig);
        
        public static async UniTask<Res> Download(List<BatchFileDownloadConfig> configs, FileDownloadedHandler onFileDownloaded = null,
            Action<float> onProgress = null, int timeoutSeconds = 60, CancellationToken cancellationToken = default)
        {
            // An empty list succeeds at once, with no logging and no callbacks.
            if (configs.Count == 0)
                return Res.Ok();

            // Keeps the first config for each LocalPath so no two downloads write the same temp
            // and final files. For example, five configs where two share a path give four
            // downloads and one logged duplicate.
            var filteredConfigs = configs
                .GroupBy(x => x.LocalPath)
                .Select(g => g.First())
                .ToList();
            var numDuplicates = configs.Count - filteredConfigs.Count;
            if (numDuplicates != 0)
                Debug.LogError($"[{nameof(BatchFileDownloader)}] Found {numDuplicates} duplicate items");
            
            Debug.Log($"[{nameof(BatchFileDownloader)}] downloading {filteredConfigs.Count} items:\n" + string.Join("\n", filteredConfigs.Select(c => c.Url)));
            
            // Shared by every callback. totalProgress counts finished files and singleProgress is
            // the fraction of the file in flight. Overall progress is (totalProgress +
            // singleProgress) / total, a float division. With 4 files, 1 done and the next at 0.5,
            // it reports 1.5 / 4 = 0.375.
            int totalProgress = 0;
            float singleProgress = 0;
            int total = filteredConfigs.Count;
            
            // Each download is wrapped in a function, so it starts only when the batch runner
            // invokes it, not while the list is built.
            var funcs = filteredConfigs.Select(file => new Func<UniTask<Res>>(() =>
                {
                    return DownloadFile(file, batchFileDownloadConfig =>
                        {
                            onFileDownloaded?.Invoke(batchFileDownloadConfig);
                            totalProgress++;
                            // Cleared so the finished file's partial fraction is not counted on
                            // top of its full count.
                            singleProgress = 0;
                            onProgress?.Invoke((totalProgress + singleProgress) / total);
                        }, percent =>
                        {
                            singleProgress = percent;
                            onProgress?.Invoke((totalProgress + singleProgress) / total);
                        },
                        timeoutSeconds, cancellationToken);
                }))
                .ToList();

            var resultsList = await BatchRunnerFactory.Create().RunBatch(funcs);
            // The string converts implicitly to an error Res carrying the runner's error.
            return resultsList.IsErr(out var err)
                ? $"[{nameof(BatchFileDownloader)}] Failed to download preloaded speech: {err}"
                : Res.Ok();
        }

        private static async UniTask<Res> DownloadFile(BatchFileDownloadConfig config, FileDownloadedHandler onDone, Action<float> onProgress, int timeoutSeconds, CancellationToken cancellationToken)
        {
            // Gives up before any request is created when the session marks the network as
            // unstable; true is passed as the fallback value for that key.
            if (!SessionData.Get<bool>(SessionData.Key.IsNetworkStable, true))
                return "Connection is unstable according to Network Manager, cancelling network operation";

            var request = new UnityWebRequest(config.Url, UnityWebRequest.kHttpVerbGET);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.timeout = timeoutSeconds;

            try
            {
                var sendingAsyncOperation = request.SendWebRequest();
                // Polls once per yield and reports the current fraction. Cancellation makes Yield
                // throw OperationCanceledException.
                while (!sendingAsyncOperation.isDone)
                {
                    onProgress(request.downloadProgress);
                    await UniTask.Yield(cancellationToken);
                }

                // Thrown rather than returned, so the catch below also dispatches the network
                // exception signal.
                if (request.result == UnityWebRequest.Result.ConnectionError)
                    throw new WebException("Connection Error", WebExceptionStatus.ConnectFailure);
                
                // Other unsuccessful results return an error without dispatching the signal.
                if (request.result != UnityWebRequest.Result.Success)
                    return $"[{nameof(BatchFileLoadResultItem)}] Failed to download file: {request.result}";

                // Makes sure the target folder exists before anything is written.
                DirectoryPath.CheckDirectory(Path.GetDirectoryName(config.LocalPath));

                var saveAsTempRes = await config.SaveAsTemp(request.downloadHandler, cancellationToken);
                if (saveAsTempRes.IsErr(out var err))
                {
                    return $"[{nameof(BatchFileLoadResultItem)}] Failed to save temp file: {err}";
                }
                
                // Runs only after a good temp file exists, so a failed download leaves the current
                // file untouched.
                await TryBackupFile(config, cancellationToken);

                // Copy with overwrite, then delete, forms the replace step, retried through the
                // helper. The temp file is removed only after the copy succeeds.
                var moveAutoretryRes = await MightyFileHandler.TryOperation5TimesAsync(() =>
                {
                    File.Copy(config.LocalTempPath, config.LocalPath, true);
                    File.Delete(config.LocalTempPath);
                }, cancellationToken);

                if (moveAutoretryRes.IsErr(out var moveErr))
                {
                    return $"[{nameof(BatchFileLoadResultItem)}] Failed to save file: {moveErr}";
                }

                // Reached only after the final file is in place, so progress counts saved files
                // only.
                onDone(config);
                return Res.Ok();
            }
            catch (OperationCanceledException)
            {
                // Rethrown, so callers see the cancellation instead of an error result.
                throw;
            }
            catch (Exception e)
            {
                if (e is UnityWebRequestException || e is WebException)
                {
                    Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(BatchFileDownloader), e, nameof(DownloadFile));
                }

                // Any other exception becomes an error result through implicit conversion.
                return e;
            }
            finally
            {
                // Runs on every path, including cancellation.
                request.Dispose();
            }
        }

        /// <summary>
        /// Copies the current file to LocalBackupPath before it is overwritten. It skips this when
        /// the folder or file does not exist yet, as on a first download. Failures are only logged,
        /// so a backup problem does not stop the update.
        /// </summary>
        private static async Task TryBackupFile(BatchFileDownloadConfig config, CancellationToken cancellationToken)
        {
            try
            {
                var dirPath = Path.GetDirectoryName(config.LocalPath);
                if (!Directory.Exists(dirPath))
                    return;

                if (!File.Exists(config.LocalPath))
                    return;

                await MightyFileHandler.TryOperation5TimesAsync(() => File.Copy(config.LocalPath, config.LocalBackupPath, true), cancellationToken);
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(BatchFileDownloader)}] Failed to backup file: {e}");
            }
        }
    }
}
