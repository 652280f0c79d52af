using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Core.Api.Files.Download
{
    /// <summary>
    /// Checks which remote files changed since the last local update and downloads only those,
    /// skipping frozen files that already have a local timestamp.
    /// </summary>
    public static class BatchFileUpdater
    {
        public static async UniTask<Res> UpdateFiles(
            [UsedImplicitly] Opt<ApiAccess> access,
            List<FileUpdateConfig> updateConfigs,
            BatchFileDownloadConfigGenerator batchFileDownloadConfigGenerator,
            BatchFileDownloader.FileDownloadedHandler fileDownloadedHandler,
            Action<float> progress,
            CancellationToken cancellationToken)
        {
            if (updateConfigs.Count == 0)
            {
                Debug.LogWarning("[BatchFileUpdater] No update configs provided");
                return Res.Ok();
            }

            // Frozen files are dropped up front once a local update timestamp exists, so they are
            // never sent to the server; a frozen file with no timestamp is still fetched once.
            updateConfigs = updateConfigs
                .Where(c => !c.Frozen || !PlayerPrefs.HasKey(LocalFileProcessor.GetUpdateTimestampPlayerPrefsKey(c.RemotePath)))
                .ToList();

            // If every config was frozen and present, no request is made at all.
            if (updateConfigs.Count == 0)
                return Res.Ok();

            // A failed check returns its error before any download starts, so nothing local
            // changes when the server cannot be reached.
            if ((await CheckUpdate(access, updateConfigs, cancellationToken)).IsErr(out Exception ex, out var downloadInfo))
                return ex;

            return await DownloadUpdate(downloadInfo, updateConfigs, batchFileDownloadConfigGenerator, fileDownloadedHandler, progress, cancellationToken);
        }

        /// <summary>
        /// Turns the server's batch answer into download configs and runs them; entries with no
        /// matching update config are logged and skipped rather than failing the batch.
        /// </summary>
        public static async UniTask<Res> DownloadUpdate(
            [NotNull] BatchFileLoadResult downloadInfo,
            List<FileUpdateConfig> updateConfigs,
            [CanBeNull] BatchFileDownloadConfigGenerator batchFileDownloadConfigGenerator,
            [CanBeNull] BatchFileDownloader.FileDownloadedHandler fileDownloadedHandler,
            [CanBeNull] Action<float> progress = null,
            CancellationToken cancellationToken = default)
        {
            return await BatchFileDownloader.Download(
                downloadInfo.Batch
                    .Select(kvp =>
                    {
                        var remotePath = kvp.Key;
                        var url = kvp.Value.Url;
                        var lastModifiedOnRemote = kvp.Value.LastModified;

                        var fileUpdateConfig = updateConfigs.FirstOrDefault(c => c.RemotePath == remotePath);

                        if (fileUpdateConfig != null)
                        {
                            // Checked again here because DownloadUpdate is public and can be
                            // called with a batch that did not pass through the filter in
                            // UpdateFiles.
                            if (fileUpdateConfig.Frozen && PlayerPrefs.HasKey(LocalFileProcessor.GetUpdateTimestampPlayerPrefsKey(remotePath)))
                            {
                                Debug.Log($"[BatchFileUpdater] File frozen and exists on local, won't update ({fileUpdateConfig.LocalPath})");
                                return null;
                            }

                            // The generator is marked CanBeNull but is invoked without a check, so
                            // any batch with a matching config needs a generator.
                            return batchFileDownloadConfigGenerator(url, lastModifiedOnRemote, fileUpdateConfig);
                        }

                        Debug.LogError($"[BatchFileUpdater] Failed to find update config for " + remotePath);
                        return null;
                    })
                    .Where(c => c != null)
                    .ToList(),
                fileDownloadedHandler, progress, 600, cancellationToken);
        }

        /// <summary>
        /// Refuses to contact the server when the session flag says the connection is unstable
        /// (default true when unset), or when there is no access or session ticket.
        /// </summary>
        public static async UniTask<Res<BatchFileLoadResult>> CheckUpdate(
            [NotNull] Opt<ApiAccess> accessOpt,
            List<FileUpdateConfig> updateConfigs,
            CancellationToken cancellationToken)
        {
            if (!SessionData.Get<bool>(SessionData.Key.NetworkConnectionStable, true))
                return "Connection is unstable according to Network Manager, cancelling network operation";

            if (!accessOpt.IsSome(out var access))
            {
                return "[BatchFileUpdater] No access provided";
            }

            if (string.IsNullOrWhiteSpace(access.SessionTicket))
            {
                return "[BatchFileUpdater] No session ticket provided";
            }

            return await GetDownloadInformation(access, updateConfigs, cancellationToken);
        }

        private static async UniTask<Res<BatchFileLoadResult>> GetDownloadInformation(
            [NotNull] ApiAccess access,
            List<FileUpdateConfig> configs,
            CancellationToken cancellationToken)
        {
            var postBody = new
            {
                data = configs
                    .Select(c =>
                    {
                        var remotePath = c.RemotePath;

                        // An empty timestamp is sent when the local file is missing, and the stale
                        // PlayerPrefs key is removed by the same call, so the server treats that
                        // file as not present locally.
                        var lastModifiedOnLocal = LocalFileProcessor.DeletePlayerPrefsKeyIfFileNotExists(c)
                            ? ""
                            : PlayerPrefs.GetString(LocalFileProcessor.GetUpdateTimestampPlayerPrefsKey(remotePath));

                        return new
                        {
                            remotePath, lastModifiedOnLocal
                        };
                    })
                    .ToList()
            };

            var jsonBody = JObject.FromObject(postBody).ToString();

            var bodyRaw = Encoding.UTF8.GetBytes(jsonBody);

            using var request = new UnityWebRequest(access.Endpoint + "file", "POST")
            {
                uploadHandler = new UploadHandlerRaw(bodyRaw),
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = 30
            };

            request.SetRequestHeader("Content-Type", "application/json");

            request.SetRequestHeader("x-functions-key", access.ApiKey);
            request.SetRequestHeader("x-session-ticket", access.SessionTicket);

            try
            {
                // Cancellation surfaces as an exception and is returned through the catch below as
                // an error result.
                var r = await request.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);

                // Connection errors are rethrown as WebException so they reach the catch and raise
                // the network signal; other failures return a plain error without it.
                if (r.result == UnityWebRequest.Result.ConnectionError)
                {
                    throw new WebException("Connection Error", WebExceptionStatus.ConnectFailure);
                }

                if (r.result != UnityWebRequest.Result.Success)
                {
                    return "[BatchFileUpdater] Failed to retrieve download info, loading from cache: " + r.downloadHandler.text;
                }

                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<BatchFileLoadResult>(r.downloadHandler.text);

                // Entries the server reports as not existing are removed before the result is used
                // for downloading.
                result.CleanNotExisting();

                return result;
            }
            catch (Exception e)
            {
                // Only network exception types are signalled; JSON or other errors are returned
                // without dispatching.
                if (e is UnityWebRequestException or WebException)
                    Supyrb.Signals.Get<Core.Signals.ExceptionInNetworkModulesSignal>().Dispatch("BatchFileUpdater", e, nameof(GetDownloadInformation));
                return e;
            }
        }

        public delegate BatchFileDownloadConfig BatchFileDownloadConfigGenerator(string url, string lastModifiedOnRemote, FileUpdateConfig fileUpdateConfig);
    }
}
