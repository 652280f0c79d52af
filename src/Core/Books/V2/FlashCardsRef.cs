/*
 * Loads flash-card bundles and their questions whenever the source loader updates. Each update
 * cancels the previous run and waits until the loader's source is no longer Default. It then
 * builds one JSON path per bundle for the current language, downloads the files only when data
 * came from the server, and reads and parses the local copies. Bundles whose questions could not
 * be read are dropped, and Ready is set once a run has finished. Dispose cancels any run still in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Api.Files.Download;
using Core.Books.V2.Source;
using Core.Common;
using Core.PF.TitleData;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2
{
    [UsedImplicitly]
    public sealed class FlashCardsRef : IDisposable
    {
        private readonly IDbSourceLoader _sourceLoader;
        private readonly IApiAccessProvider _apiAccessProvider;
        private readonly IS3ConfigProvider _s3ConfigProvider;
        private readonly Language _language;

        /// <summary>
        /// Belongs to the newest run; replaced on every OnUpdate.
        /// </summary>
        private CancellationTokenSource _updateCts;
        public bool Ready { get; private set; }

        /// <summary>
        /// Question lists keyed by bundle id. Rebuilt on each run and read only within that run.
        /// </summary>
        private readonly Dictionary<int, List<FlashCardsQuestion>> _flashCardsQuestions = new();

        public readonly List<FlashCardsBundle> FlashCardsBundles = new();
        /// <summary>
        /// Ids of every question with IsActive false, across all bundles that loaded.
        /// </summary>
        public readonly List<int> InactiveFlashCardsQuestionIds = new();

        public FlashCardsRef(
            IDbSourceLoader sourceLoader,
            IApiAccessProvider apiAccessProvider,
            Language language,
            IS3ConfigProvider s3ConfigProvider
        )
        {
            _sourceLoader = sourceLoader;
            _apiAccessProvider = apiAccessProvider;
            _language = language;
            _s3ConfigProvider = s3ConfigProvider;
            _sourceLoader.OnUpdate += UpdateRef;
        }

        private void UpdateRef()
        {
            // Cancels a run that may still be in progress, so only the newest one keeps its token
            // live, then starts a new run without awaiting it.
            _updateCts?.Cancel();
            _updateCts = new CancellationTokenSource();

            UpdateRefAsync(_updateCts.Token).Forget();
        }

        private async UniTaskVoid UpdateRefAsync(CancellationToken cancellationToken)
        {
            // Polls once per Update frame until the source is no longer Default; cancellation ends
            // the wait.
            await UniTask.WaitWhile(() => _sourceLoader.Source == LoadSource.Default,
                PlayerLoopTiming.Update, cancellationToken);

            var path = _s3ConfigProvider.S3Config.BooksConfig.GetBooksCurrentPath()["FlashCardsQuestions"];

            var jsonFiles = new List<JsonFileUpdateConfig>();
            var language = _language.CurrentLanguage;

            foreach (var bundle in _sourceLoader.Data.FlashCardsBundlesRaw)
            {
                // The bundle id is padded to twelve digits for the folder name, so id 42 becomes
                // "000000000042". The file's Id keeps the plain "42" for parsing later.
                var id = bundle.Id.ToString().PadLeft(12, '0');
                var jsonFile = JsonFileUpdateConfig.ForDb($"{path}/{id}/{language.LanguageCode}.json",
                    bundle.Id.ToString());
                jsonFiles.Add(jsonFile);
            }

            // Only server-loaded data triggers a download. For other sources, and after a failed
            // download, the files already on disk are read.
            if (_sourceLoader.Source == LoadSource.Server)
            {
                var jsonFilesUpdateResult = await JsonBatchFileUpdater.UpdateFiles(
                    _apiAccessProvider.GetApiAccess(), jsonFiles, cancellationToken: cancellationToken);

                if (jsonFilesUpdateResult.IsErr(out var e))
                {
                    Debug.LogError(
                        $"[DbSourceLoader] Failed to update flashcards questions, will try to use cached files: {e}");
                }
            }

            _flashCardsQuestions.Clear();
            foreach (var jsonFile in jsonFiles)
            {
                var readResult = await LocalFileProcessor.ReadLocalJsonAsync(jsonFile, cancellationToken);

                if (readResult.IsErr(out var e, out var questionsJson))
                {
                    Debug.LogError($"[{nameof(FlashCardsRef)}] Failed to read questions json:  {e}: {jsonFile.Id}");
                    continue;
                }

                List<FlashCardsQuestion> questions;
                try
                {
                    questions = JsonConvert.DeserializeObject<ListOf<FlashCardsQuestion>>(questionsJson);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[{nameof(FlashCardsRef)}] Failed to parse questions json:  {ex}: {jsonFile.Id}");
                    continue;
                }

                // Parses the plain bundle id back out of the file Id. TryAdd keeps the first list
                // if two files share a bundle id.
                _flashCardsQuestions.TryAdd(int.Parse(jsonFile.Id), questions);
            }

            FlashCardsBundles.Clear();
            InactiveFlashCardsQuestionIds.Clear();
            var statuses = _sourceLoader.Data.DevelopmentStatuses;
            foreach (var bundle in _sourceLoader.Data.FlashCardsBundlesRaw)
            {
                // A bundle whose file was skipped above has no question list and is left out.
                if (!_flashCardsQuestions.TryGetValue(bundle.Id, out var questions))
                {
                    continue;
                }
                InactiveFlashCardsQuestionIds.AddRange(questions.Where(q => !q.IsActive).Select(q => q.Id));
                // Every bundle must have a matching development status id; First throws otherwise.
                var status = statuses.First(s => s.Id == bundle.DevelopmentStatusId).Status;
                var flashCardsBundle = new FlashCardsBundle(bundle, questions, status);
                FlashCardsBundles.Add(flashCardsBundle);
            }

            // Ready is set after the first completed run and is never cleared here, so it stays
            // true while later runs rebuild the lists.
            Ready = true;
        }

        public void Dispose()
        {
            _updateCts?.Cancel();
            _updateCts?.Dispose();
        }
    }
}
