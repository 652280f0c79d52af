/*
 * Fetches one JSON file by first asking JsonBatchFileUpdater to refresh the local copy, then
 * reading that local copy and deserializing it into the requested type. A failed refresh is only
 * logged, so a copy already on disk can still be served; a read or parse failure comes back as an
 * error result instead of a throw.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace Core.Api.Files.Download
{
    [UsedImplicitly]
    public class DefaultSingleTextFileLoader : ISingleTextFileLoader
    {
        [Inject]
        private readonly IApiAccessProvider _apiAccessProvider;

        public DefaultSingleTextFileLoader(IApiAccessProvider apiAccessProvider)
        {
            _apiAccessProvider = apiAccessProvider;
        }

        public async UniTask<Res<T>> LoadObject<T>(JsonFileUpdateConfig config, CancellationToken cancellationToken)
        {
            var rawRes = await LoadRaw(config, cancellationToken);

            // A failed local read ends here, and no parsing is tried.
            if (rawRes.IsErr(out var ex, out var raw))
                return ex;

            try
            {
                var obj = JsonConvert.DeserializeObject<T>(raw);
                
                return obj;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        private async UniTask<Res<string>> LoadRaw(
            JsonFileUpdateConfig config,
            CancellationToken cancellationToken)
        {
            // The batch updater takes a list, so the single config is wrapped in one.
            var updateConfigs = new List<JsonFileUpdateConfig> {config};
            
            var updateRes = await JsonBatchFileUpdater.UpdateFiles(
                _apiAccessProvider.GetApiAccess(), updateConfigs, null, cancellationToken);

            if (updateRes.IsErr(out var updateEx))
            {
                // Not returned: the local read below still runs against whatever copy is on disk.
                Debug.LogError($"[SingleTextFileLoader] Failed to update file {config.RemotePath}, will try use cached version: " + updateEx);
            }

            var readRes = await LocalFileProcessor.ReadLocalJsonAsync(config, cancellationToken);

            return readRes;
        }
    }
}
