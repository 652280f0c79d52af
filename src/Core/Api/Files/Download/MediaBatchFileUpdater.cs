/*
 * Adapts media file updates to the generic batch updater, exposed as an extension method on
 * Opt<ApiAccess>. Each file is wrapped in a MediaBinaryBatchFileDownloadConfig. After each
 * download, the handler reports the remote path to an optional callback and then saves the remote
 * last-modified value to PlayerPrefs, under the same key LocalFileProcessor uses.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Api.Files.Download {
    public static class MediaBatchFileUpdater {
        public static UniTask<Res> UpdateFiles(this Opt<ApiAccess> access, List<FileUpdateConfig> updateConfigs,
            Action<string> onFileLoaded = null, Action<float> progress = null, CancellationToken cancellationToken = default) =>
            BatchFileUpdater.UpdateFiles(access, updateConfigs,
                MediaBatchFileDownloadConfigGenerator, config => MediaFileDownloadedHandlerWithReporter(config, onFileLoaded),
                progress, cancellationToken);

        public static BatchFileDownloadConfig MediaBatchFileDownloadConfigGenerator(string url,
            string lastModifiedOnRemote, FileUpdateConfig fileUpdateConfig) =>
            new MediaBinaryBatchFileDownloadConfig(fileUpdateConfig, url, lastModifiedOnRemote);

        /// <summary>
        /// Same bookkeeping as the reporter variant, with no callback; UpdateFiles itself uses the
        /// reporter variant.
        /// </summary>
        public static void MediaFileDownloadedHandler(BatchFileDownloadConfig downloadConfig) =>
            SaveUpdateTime((MediaBinaryBatchFileDownloadConfig)downloadConfig);

        public static void MediaFileDownloadedHandlerWithReporter(BatchFileDownloadConfig downloadConfig,
            Action<string> remotePathReporter) {
            var config = (MediaBinaryBatchFileDownloadConfig)downloadConfig;
            // The callback runs before the timestamp is stored, and a null callback is skipped.
            remotePathReporter?.Invoke(config.RemotePath);
            SaveUpdateTime(config);
        }

        private static void SaveUpdateTime(MediaBinaryBatchFileDownloadConfig config) {
            PlayerPrefs.SetString(LocalFileProcessor.GetUpdateTimestampPlayerPrefsKey(config.RemotePath),
                config.LastModifiedOnRemote);
            // Flushes to disk right away, so each file's timestamp is written as soon as that file
            // is handled.
            PlayerPrefs.Save();
        }
    }
}
