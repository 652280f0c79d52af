/*
 * Loads the book database. One update config is built per file from the loader data, the current
 * books path in the S3 config and the language. A remote load first refreshes those files through
 * the batch JSON updater, dispatching progress signals as it goes. The local files are then parsed
 * in config order, each through the object set instruction the loader data supplies for its id. If
 * a parse fails and the file has a backup, the backup replaces the file and it is parsed again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Core.Api.Files.Download;
using Core.Common;
using Core.PF.TitleData;
using Core.Signals;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Supyrb;
using UnityEngine;

namespace Core.Books.V2.Source {
    [UsedImplicitly]
    public class DefaultDbSourceLoaderRepository : IDbSourceLoaderRepository {
        private readonly IS3ConfigProvider _s3ConfigProvider;
        private readonly Language          _language;
        private readonly IApiAccessProvider _apiAccessProvider;

        public DefaultDbSourceLoaderRepository(
            IS3ConfigProvider s3ConfigProvider,
            Language language,
            IApiAccessProvider apiAccessProvider
        ) {
            _s3ConfigProvider = s3ConfigProvider;
            _language         = language;
            _apiAccessProvider = apiAccessProvider;
        }

        public async UniTask<Res> Load(
            LoadSource             loadSource,
            DbSourceLoaderData     data,
            CancellationToken      cancellationToken
        ) {
            var configs = IDbSourceLoaderRepository.GenerateConfigs(data, _s3ConfigProvider.S3Config.BooksConfig.GetBooksCurrentPath(), _language);

            // Only REMOTE downloads anything; any other source goes straight to the files already
            // on disk.
            if (loadSource == LoadSource.REMOTE) {
                var updateResult = await JsonBatchFileUpdater.UpdateFiles(_apiAccessProvider.GetApiAccess(), configs, progressPercentage => Supyrb.Signals.Get<ShowLoadingProgressSignal>().Dispatch(progressPercentage), cancellationToken);
                // A failed update is logged but not returned, so loading continues with whatever
                // local copies exist.
                if (updateResult.IsErr(out var updateError)) {
                    Debug.LogError($"[DbSourceLoader] Failed to update, will try to use cached files: {updateError}");
                }
            }

            // This runs on both paths, so the progress display closes even when no download took
            // place.
            Supyrb.Signals.Get<HideLoadingProgressSignal>().Dispatch();
            return await ParseLocalFiles(data, configs, cancellationToken);
        }

        private static async UniTask<Res> ParseLocalFiles(
            DbSourceLoaderData          data,
            List<JsonFileUpdateConfig>  configs,
            CancellationToken cancellationToken
        ) {
            foreach (var config in configs) {
                var result = await ParseLocalFile(data, config, cancellationToken);
                if (result.IsErr(out var parseError)) {
                    // The first failing file stops the loop, and its id is prefixed to the error,
                    // so later files are left unparsed.
                    return $"{config.Id} --- {parseError}";
                }
            }

            return Res.Ok();
        }

        /// Reads the local file and executes the respective object set instruction
        private static async UniTask<Res> ParseLocalFile(DbSourceLoaderData data, JsonFileUpdateConfig config, CancellationToken cancellationToken) {
            var readResult = await LocalFileProcessor.ReadLocalJsonAsync(config, cancellationToken);
            if (readResult.IsErr(out var readError, out var rawData)) {
                return readError;
            }

            // Exceptions from the instruction or from the backup fallback are returned as an error
            // result instead of propagating.
            try {
                if (!data.GetObjectSetInstruction(config.Id).IsSome(out var execute)) {
                    throw new Exception($"[DbSourceLoader] No object set instruction for {config.Id}");
                }

                var parseResult = execute(rawData);
                // The backup is tried only when the parse fails and the config reports a backup;
                // otherwise the parse result is returned as is.
                if (parseResult.IsErr(out var parseError) && config.BackupAvailable()) {
                    Debug.LogError($"[DbSourceLoader] Failed to parse {config.Id} (will try to use backup): {parseError}");
                    // The backup overwrites the local file and is then deleted, so it is used up
                    // by this attempt.
                    var backupFallbackResult = await MightyFileHandler.TryOperation5TimesAsync(() => {
                        File.Copy(config.LocalBackupPath, config.LocalPath, true);
                        File.Delete(config.LocalBackupPath);
                    }, cancellationToken);
                    if (backupFallbackResult.IsErr(out var backupError)) {
                        Debug.LogError($"[DbSourceLoader] Failed to use backup file for {config.Id}: {backupError}");
                        // When restoring fails, the original parse error is returned rather than
                        // the copy error.
                        return parseError;
                    }

                    // Re-reads and re-parses the restored file through this same method.
                    return await ParseLocalFile(data, config, cancellationToken);
                }

                return parseResult;
            } catch (Exception e) {
                return e;
            }
        }
    }
}
