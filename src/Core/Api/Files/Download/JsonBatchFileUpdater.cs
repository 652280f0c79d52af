/*
 * Adapts JSON file updates to the generic batch updater. UpdateFiles upcasts each
 * JsonFileUpdateConfig and passes two callbacks: a generator that wraps each file as a
 * JsonBatchFileDownloadConfig, and a handler that stores the file's remote last-modified value in
 * PlayerPrefs after its download, under the key built by LocalFileProcessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Api.Files.Download {
    public static class JsonBatchFileUpdater {
        public static UniTask<Res> UpdateFiles(Opt<ApiAccess> access, List<JsonFileUpdateConfig> updateConfigs,
            Action<float> progress = null, CancellationToken cancellationToken = default) => BatchFileUpdater.UpdateFiles(access,
            updateConfigs.Select(c => (FileUpdateConfig)c).ToList(), JsonBatchFileDownloadConfigGenerator,
            JsonFileDownloadedHandler, progress, cancellationToken);
        

        /// <summary>
        /// The downcast assumes the batch updater hands back the configs passed into UpdateFiles,
        /// all of which are JsonFileUpdateConfig instances.
        /// </summary>
        private static BatchFileDownloadConfig JsonBatchFileDownloadConfigGenerator(string url,
            string lastModifiedOnRemote, FileUpdateConfig fileUpdateConfig) =>
            new JsonBatchFileDownloadConfig((JsonFileUpdateConfig)fileUpdateConfig, url, lastModifiedOnRemote);

        private static void JsonFileDownloadedHandler(BatchFileDownloadConfig downloadConfig) {
            var config = (JsonBatchFileDownloadConfig)downloadConfig;
            PlayerPrefs.SetString(LocalFileProcessor.GetUpdateTimestampPlayerPrefsKey(config.RemotePath),
                config.LastModifiedOnRemote);
            // Saving right away writes the timestamp to disk now instead of waiting for Unity's
            // own save.
            PlayerPrefs.Save();
        }
    }
}
