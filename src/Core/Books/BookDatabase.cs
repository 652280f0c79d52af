/*
 * Loads book data from JSON files whose paths come from title data, and deserializes each file
 * into a public field. `Reinitialize` cancels any earlier run and starts `Initialize`.
 * `Initialize` waits until title data has a source, and also for authentication when that source
 * is the server. It then loads from that source; if a server load fails it falls back to local
 * files. If no load succeeds it dispatches `NotAutonomousSignal`. A load reads the general files
 * first, waits for a current language, reads the translated files and then builds dictionaries.
 * After a server load, each reconnect starts a reload from the server, and the listener is removed
 * once a reload succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Api;
using Core.Api.Files.Download;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Core.PF;
using Core.PF.TitleData;
using UnityEngine;

namespace Core.Books
{
    [UsedImplicitly]
    public class BookDatabase : IBrydenSettingsProvider, IDisposable
    {
        private readonly PlayfabTitleData _titleData;
        private readonly Language _language;
        private readonly PlayfabService _pf;
        /// <summary>
        /// Assigned only when a load ends with `Source` equal to `Server`, so it can still be null
        /// in `Dispose`.
        /// </summary>
        private ConnectionSignal _connectionSignal;

        /// <summary>
        /// Assigned from the `BraydenSettingsBase` file and stays null if that id is absent from
        /// the books config.
        /// </summary>
        public BraydenSettingsBook BraydenBook { get; private set; }
        /// <summary>
        /// These fields are assigned by the translated-file instructions below, so their content
        /// follows the current language at load time.
        /// </summary>
        public CoursesCallarix CoursesCallarix;
        public CallarixPacks callarixPacks;
        public Type3Data type3Data;
        public InteractiveCourseBase InteractiveCourseBase;

        /// <summary>
        /// Belongs to the current initialization run and is replaced on every `Reinitialize`.
        /// </summary>
        private CancellationTokenSource _initCts;
        /// <summary>
        /// Belongs to the reload started by the latest reconnect.
        /// </summary>
        private CancellationTokenSource _reloadCts;

        public BookDatabase(PlayfabTitleData titleData, Language language, PlayfabService pf)
        {
            _pf = pf;
            _titleData = titleData;
            _language = language;

            // Loading runs without being awaited, so readers check `Source` to know when the
            // fields are filled.
            Reinitialize().Forget();
        }

        /// <summary>
        /// Stays `None` until a load succeeds, then holds `Server` or `Local`.
        /// </summary>
        public LoadSource Source { get; private set; }

        public void Dispose()
        {
            _initCts?.Cancel();
            _initCts?.Dispose();

            _connectionSignal?.RemoveListener(OnConnection);
        }

        public async UniTask Reinitialize()
        {
            // Reset first, so `Source` reads `None` for as long as the new run is in progress.
            Source = LoadSource.None;

            // Cancelling the previous run makes its pending waits throw, so two runs never keep
            // assigning the fields at once.
            _initCts?.Cancel();
            _initCts = new CancellationTokenSource();
            await Initialize(_initCts.Token);
        }

        private async UniTask Initialize(CancellationToken cancellationToken)
        {
            // The title data source decides where to load from, and its config supplies the file
            // paths.
            await UniTask.WaitWhile(() => _titleData.Source == LoadSource.None, PlayerLoopTiming.Update,
                cancellationToken);

            var tryLoadSource = _titleData.Source;
            if (tryLoadSource == LoadSource.Server)
                await UniTask.WaitWhile(() => _pf.AuthData == null, PlayerLoopTiming.Update, cancellationToken);

            var loadRes = await LoadBooks(tryLoadSource, cancellationToken);
            if (loadRes.IsErr(out var e))
            {
                // A local load has nothing left to fall back to.
                if (tryLoadSource == LoadSource.Local)
                {
                    Debug.LogError($"[BookDatabase] Not stand-alone: one or more files could not be loaded ({e})");
                    Supyrb.Signals.Get<NotAutonomousSignal>().Dispatch(nameof(Initialize));
                    return;
                }
                else if (tryLoadSource == LoadSource.Server)
                {
                    // A failed server load retries from files that are already cached on disk.
                    tryLoadSource = LoadSource.Local;
                    loadRes = await LoadBooks(tryLoadSource, cancellationToken);
                    if (loadRes.IsErr(out var localErr))
                    {
                        Debug.LogError(
                            $"[BookDatabase] Not stand-alone: one or more files could not be loaded ({localErr})");
                        Supyrb.Signals.Get<NotAutonomousSignal>().Dispatch(nameof(Initialize));
                        return;
                    }
                }
            }

            Source = tryLoadSource;

            Debug.Log($"[BookDatabase] Loaded from {Source}");

            // Only a server-backed load listens for reconnects.
            if (Source == LoadSource.Server)
            {
                Supyrb.Signals.Get<ConnectionSignal>(out _connectionSignal);
                _connectionSignal.AddListener(OnConnection);
            }
        }

        private void OnConnection(bool connected)
        {
            // Disconnects are ignored; only a regained connection triggers a reload.
            if (!connected)
                return;

            // A newer connection event cancels a reload that is still waiting or loading, so only
            // the latest one finishes.
            _reloadCts?.Cancel();
            _reloadCts = new CancellationTokenSource();

            TryUpdateBooksOnReload(_reloadCts.Token).Forget();
        }

        private async UniTaskVoid TryUpdateBooksOnReload(CancellationToken cancellationToken)
        {
            // The reload waits until title data itself has come from the server.
            await UniTask.WaitUntil(() => _titleData.Source == LoadSource.Server, PlayerLoopTiming.Update,
                cancellationToken);
            await UniTask.WaitWhile(() => _pf.AuthData == null, PlayerLoopTiming.Update, cancellationToken);

            var loadRes = await LoadBooks(LoadSource.Server, cancellationToken);
            if (loadRes.IsErr(out var e))
            {
                Debug.LogError("[BookDatabase] Failed to update: " + e);
                Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch("BookDatabase", e, nameof(TryUpdateBooksOnReload));
            }
            else
            {
                Source = LoadSource.Server;
                Debug.Log($"[BookDatabase] Reloaded from {Source}");
                // After one successful reload, later reconnects no longer reload.
                _connectionSignal.RemoveListener(OnConnection);
            }
        }

        private async UniTask<Res> LoadBooks(LoadSource loadSource, CancellationToken cancellationToken)
        {
            try
            {
                DirectoryPath.CheckGeneralBooksDirectory();

                Res generalRes = await LoadGeneralJsons(loadSource, cancellationToken);
                if (generalRes.IsErr(out var generalErr))
                    return generalErr;

                // Translated paths contain the language code, so they cannot be built before a
                // language is set.
                await UniTask.WaitUntil(() => _language.CurrentLanguage != null, PlayerLoopTiming.Update,
                    cancellationToken);

                Res translatedRes = await LoadTranslatedJsons(loadSource, cancellationToken);
                if (translatedRes.IsErr(out var translatedErr))
                    return translatedErr;

                // Dictionaries are built only after every general and translated file has parsed.
                CreateDictionaries();

                return Res.Ok();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is returned as an error result through implicit conversion.
                return e;
            }
        }

        private async UniTask<Res> LoadGeneralJsons(LoadSource loadSource, CancellationToken cancellationToken)
        {
            // The config maps ids to paths. Only ids with a general instruction are kept:
            // `CallarixPacks` is kept, while an id such as `Type3Data` is dropped here.
            var generalJsons = _titleData.S3Config.BooksConfig.GetBooksCurrentPath();
            var filesToUpdate = generalJsons
                .Where(kvp => GetGeneralObjectSetInstruction(kvp.Key).IsSome())
                .Select(kvp => JsonFileUpdateConfig.ForGs(kvp.Value, DirectoryPath.GeneralBooks, kvp.Key))
                .ToList();

            // Downloads happen only for server loads. A failed download is only logged, and
            // parsing then uses whatever copies are on disk.
            if (loadSource == LoadSource.Server)
            {
                Res updateRes = await JsonBatchFileUpdater.UpdateFiles(_pf.GetApiAccess(), filesToUpdate,
                    progressPercentage =>
                        Supyrb.Signals.Get<ShowLoadingProgressSignal>()
                            .Dispatch(progressPercentage, nameof(LoadGeneralJsons)), cancellationToken);
                if (updateRes.IsErr(out var e))
                    Debug.LogError($"[BookDatabase] Failed to update general jsons, will try to use cached files: {e}");
            }

            Res res = await ParseLocalFiles(filesToUpdate, GetGeneralObjectSetInstruction, cancellationToken);
            return res;
        }

        private static async Task<Res> ParseLocalFiles(List<JsonFileUpdateConfig> configs,
            Func<string, Opt<Action<string>>> getInstruction, CancellationToken cancellationToken)
        {
            // Parsing stops at the first failing file; fields assigned by earlier files keep their
            // new values.
            foreach (JsonFileUpdateConfig config in configs)
            {
                Res parseRes = await ParseLocalFile(config, getInstruction, cancellationToken);
                if (parseRes.IsErr(out var e))
                    return e;
            }

            return Res.Ok();
        }

        private static async Task<Res> ParseLocalFile(JsonFileUpdateConfig config,
            Func<string, Opt<Action<string>>> getInstruction, CancellationToken cancellationToken)
        {
            // Reads the file from the local path in the config, whether or not a download
            // happened.
            var parseLocalRes = await LocalFileProcessor.ReadLocalJsonAsync(config, cancellationToken);
            if (parseLocalRes.IsErr(out var e, out var json))
                return e;
            try
            {
                // An id without an instruction is turned into an error result by the catch below.
                if (!getInstruction(config.Id).IsSome(out var instruction))
                    throw new Exception("[DbSourceLoader] No object set instruction for " + config.Id);
                // The instruction deserializes the JSON and assigns a field; a deserialization
                // exception becomes an error result.
                instruction(json);
                return Res.Ok();
            }
            catch (Exception e1)
            {
                return e1;
            }
        }

        private async UniTask<Res> LoadTranslatedJsons(LoadSource loadSource, CancellationToken cancellationToken)
        {
            var translatedJsons = _titleData.S3Config.BooksConfig.GetBooksCurrentPath();
            var filesToUpdate = translatedJsons
                .Where(kvp => GetTranslatedObjectSetInstruction(kvp.Key).IsSome())
                .Select(kvp => JsonFileUpdateConfig.ForGs(kvp.Value.Replace("LangTag",
                    _language.CurrentLanguage.LanguageCode), DirectoryPath.Books, kvp.Key)).ToList();

            if (loadSource == LoadSource.Server)
            {
                Res updateRes = await JsonBatchFileUpdater.UpdateFiles(_pf.GetApiAccess(), filesToUpdate,
                    progressPercentage =>
                        Supyrb.Signals.Get<ShowLoadingProgressSignal>()
                            .Dispatch(progressPercentage, nameof(LoadTranslatedJsons)),
                    cancellationToken);
                if (updateRes.IsErr(out var e))
                    Debug.LogError(
                        $"[BookDatabase] Failed to update translated jsons, will try to use cached files: {e}");
            }

            Res res = await ParseLocalFiles(filesToUpdate, GetTranslatedObjectSetInstruction, cancellationToken);
            return res;
        }

        /// <summary>
        /// `BraydenBook` may be null if its file was not configured, so its call is
        /// null-conditional.
        /// </summary>
        private void CreateDictionaries()
        {
            BraydenBook?.CreateDictionaries();
            InteractiveCourseBase.CreateDictionaries();
        }

        /// <summary>
        /// Maps a general file id to the setter that deserializes it into its field; any other id
        /// gets `None`, which both filters files and fails parsing.
        /// </summary>
        private Opt<Action<string>> GetGeneralObjectSetInstruction(string id) =>
            id switch
            {
                "CallarixPacks" => Opt<Action<string>>.Some(json =>
                    callarixPacks = JsonConvert.DeserializeObject<CallarixPacks>(json)),
                "BraydenSettingsBase" => Opt<Action<string>>.Some(json =>
                    BraydenBook = JsonConvert.DeserializeObject<BraydenSettingsBook>(json)),
                _ => Opt<Action<string>>.None()
            };

        /// <summary>
        /// Works the same as the general mapping, but for the language-specific files.
        /// </summary>
        private Opt<Action<string>> GetTranslatedObjectSetInstruction(string id) =>
            id switch
            {
                "CoursesCallarix5" => Opt<Action<string>>.Some(json =>
                    CoursesCallarix = JsonConvert.DeserializeObject<CoursesCallarix>(json)),
                "Type3Data" => Opt<Action<string>>.Some(json =>
                    type3Data = JsonConvert.DeserializeObject<Type3Data>(json)),
                "InteractiveCoursesData" => Opt<Action<string>>.Some(json =>
                    InteractiveCourseBase = JsonConvert.DeserializeObject<InteractiveCourseBase>(json)),
                _ => Opt<Action<string>>.None()
            };
    }
}
