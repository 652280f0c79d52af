/*
 * Reads a JSON file through StreamingAssetsFileProcessor and deserializes it, with no network
 * update; read and parse failures are returned as error results.
 */
using System;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Api.Files.Download
{
    [UsedImplicitly]
    public class EmbededSingleTextFileLoader : ISingleTextFileLoader
    {
        public async UniTask<Res<T>> LoadObject<T>(JsonFileUpdateConfig config, CancellationToken cancellationToken)
        {
            var rawRes = await StreamingAssetsFileProcessor.ReadLocalJsonAsync(config, cancellationToken);

            if (rawRes.IsErr(out var ex, out var raw))
                return ex;

            try
            {
                var obj = JsonConvert.DeserializeObject<T>(raw);

                return obj;
            }
            catch (Exception e)
            {
                // The parse exception is turned into a failed result, so a malformed file does not
                // throw to the caller.
                return e;
            }
        }
    }
}
