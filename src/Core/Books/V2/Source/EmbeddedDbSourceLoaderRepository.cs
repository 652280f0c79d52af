/*
 * Loads the book database from files bundled in StreamingAssets, with no download. Load builds the
 * file configs from the current books path and language, then reads each file in order and hands
 * its raw JSON to the object set instruction registered for its id. The loadSource argument is not
 * used, so a remote request behaves the same as a local one.
 */
using System;
using System.Threading;
using Core.Api.Files.Download;
using Core.Common;
using Core.PF.TitleData;
using Core.Signals;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Supyrb;

namespace Core.Books.V2.Source {
    [UsedImplicitly]
    public class EmbeddedDbSourceLoaderRepository : IDbSourceLoaderRepository {
        private readonly IS3ConfigProvider _s3ConfigProvider;
        private readonly Language          _language;

        public EmbeddedDbSourceLoaderRepository(
            IS3ConfigProvider s3ConfigProvider,
            Language          language
        ) {
            _s3ConfigProvider = s3ConfigProvider;
            _language         = language;
        }

        public async UniTask<Res> Load(
            LoadSource             loadSource,
            DbSourceLoaderData     data,
            CancellationToken      cancellationToken
        ) {
            var configs = IDbSourceLoaderRepository.GenerateConfigs(data, _s3ConfigProvider.S3Config.BooksConfig.GetBooksCurrentPath(), _language);
            // No download takes place, so any progress indicator is hidden right away.
            Supyrb.Signals.Get<HideLoadingProgressSignal>().Dispatch();
            // The first failing file aborts the load, as in the default loader.
            foreach (var config in configs) {
                var result = await ParseFileFromStreamingAssets(data, config, cancellationToken);
                if (result.IsErr(out var error)) {
                    // The config id is prefixed so the error shows which file failed.
                    return $"{config.Id} --- {error}";
                }
            }
            return Res.Ok();
        }

        /// <summary>
        /// Unlike the local-file loader, there is no backup fallback: a parse error from the
        /// instruction is returned as is.
        /// </summary>
        private static async UniTask<Res> ParseFileFromStreamingAssets(
            DbSourceLoaderData        data,
            JsonFileUpdateConfig      config,
            CancellationToken cancellationToken
        ) {
            if ((await StreamingAssetsFileProcessor.ReadLocalJsonAsync(config, cancellationToken)).IsErr(out var readError, out var rawData)) {
                return readError;
            }

            // A missing instruction, or any exception the instruction throws, comes back as an
            // error result instead of propagating.
            try {
                if (!data.GetObjectSetInstruction(config.Id).IsSome(out var execute)) {
                    throw new Exception($"[DbSourceLoader] No object set instruction for {config.Id}");
                }

                return execute(rawData);
            } catch (Exception e) {
                return e;
            }
        }
    }
}
