/*
 * Collects the speech lines and media files a diagnostic scenario needs and downloads them ahead
 * of time. PreDownloadSpeech builds a text request per spoken line, using each role's voice. It
 * draws on the selector briefing, the check table actions and several check-up subtrees, which it
 * walks recursively through GetComplaints, then hands everything to the Speaker preloader.
 * PreDownloadMediaFiles merges scenario media with a fixed id list and the database's default
 * check-ups, batch-downloads them and then optionally warms them. In both methods a failure is
 * returned silently in background mode; otherwise ShowPromptWindow lets the user stop, carry on as
 * if it succeeded, or restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Api.Files.Download;
using Core.Api.Tts;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Loading;
using Core.PF.TitleData;
using Core.SpeechKit;
using Core.Signals;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Core.Diagnostic
{
    [UsedImplicitly]
    public class DefaultDiagnosticMediaPreloader : IDiagnosticMediaPreloader
    {
        /// <summary>
        /// Used both to read each role's voice gender and to run the actual speech preload.
        /// </summary>
        private readonly Speaker _speaker;
        private readonly Language _language;
        private readonly IUserNameProvider _userNameProvider;
        /// <summary>
        /// Database check-ups, used when filling case variables and as the lookup source for
        /// instrument and default media.
        /// </summary>
        private readonly DbRef _dbRef;
        /// <summary>
        /// Loading screen; progress is only pushed to it when the caller wants visible loading.
        /// </summary>
        private readonly ILoading _loading;
        private readonly IS3ConfigProvider _s3ConfigProvider;
        private readonly IApiAccessProvider _apiAccessProvider;

        /// <summary>
        /// Stores the injected dependencies as given; nothing is used until a public method runs.
        /// </summary>
        public DefaultDiagnosticMediaPreloader(
            Speaker speaker,
            Language language,
            IUserNameProvider userNameProvider,
            DbRef dbRef,
            ILoading loading,
            IS3ConfigProvider s3ConfigProvider,
            IApiAccessProvider apiAccessProvider)
        {
            _speaker = speaker;
            _language = language;
            _userNameProvider = userNameProvider;
            _dbRef = dbRef;
            _loading = loading;
            _s3ConfigProvider = s3ConfigProvider;
            _apiAccessProvider = apiAccessProvider;
        }

        /// <summary>
        /// Requests are added in a fixed sequence: assistant lines, then doctor and patient lines
        /// from actions, then check-up subtrees. The background flag suppresses every progress
        /// update and the failure prompt.
        /// </summary>
        public async UniTask<IMediaLoadStatus> PreDownloadSpeech(
            ScenarioSelectorData selectorData, 
            CheckTable checkTable, 
            ScenarioRuntimeData runtimeData, 
            bool patientWithParent, 
            bool background, 
            System.Threading.CancellationToken token)
        {
            LanguageModel language = _language.CurrentLanguage;

            var speeches = new List<SpeechLoadRequest>();

            // Each role's gender is looked up once and reused for every request of that role.
            CharacterGender assistantGender = _speaker.GetCharacterTypeGender(CharacterType.Assistant);
            if (selectorData.Briefing.IsSome(out string briefing))
            {
                speeches.Add(Speaker.SpeechLoadRequestFromCharacter(briefing, language, CharacterType.Assistant, assistantGender));
            }
            // This fixed assistant line is requested whether or not a briefing exists.
            speeches.Add(Speaker.SpeechLoadRequestFromCharacter(TextData.Get(664), language, CharacterType.Assistant, assistantGender));
            // Every action name gets an assistant request, so N actions always add N entries,
            // while doctor speech and patient answers below are only added for actions that have
            // them.
            speeches.AddRange(checkTable.Actions.Select(a => Speaker.SpeechLoadRequestFromCharacter(a.Name, language, CharacterType.Assistant, assistantGender)));

            CharacterGender doctorGender = _speaker.GetCharacterTypeGender(CharacterType.Doctor);
            // Action texts are passed through FormatCaseVariables first, so the request carries
            // the substituted text rather than the raw template.
            speeches.AddRange(checkTable.Actions.Where(a => a.Speech.IsSome()).Select(a => Speaker.SpeechLoadRequestFromCharacter(
                DiagnosticController.FormatCaseVariables(a.Speech.Unwrap(), _userNameProvider, runtimeData, _dbRef), language, CharacterType.Doctor, doctorGender)));

            // With patientWithParent set, every patient-side line is voiced by the Parent
            // character type instead.
            CharacterType patientType = patientWithParent ? CharacterType.Parent : CharacterType.Patient;
            CharacterGender patientGender = _speaker.GetCharacterTypeGender(patientType);
            speeches.AddRange(checkTable.Actions.Where(a => a.Answer.IsSome()).Select(a => Speaker.SpeechLoadRequestFromCharacter(
                DiagnosticController.FormatCaseVariables(a.Answer.Unwrap(), _userNameProvider, runtimeData, _dbRef), language, patientType, patientGender)));

            // For each child question, its details are voiced by the doctor and only the first
            // child answer by the patient; further answers are not requested, and these texts are
            // not run through FormatCaseVariables.
            if (runtimeData.CheckUpsById.TryGetValue("945", out CheckUpRef anamnesis))
            {
                foreach (CheckUpRef c in anamnesis.Children)
                {
                    if (c.Details.IsSome(out string q))
                    {
                        speeches.Add(Speaker.SpeechLoadRequestFromCharacter(q, language, CharacterType.Doctor, doctorGender));
                    }
                    CheckUpRef answer = c.Children.FirstOrDefault();
                    if (answer != null && answer.Details.IsSome(out string ans))
                    {
                        speeches.Add(Speaker.SpeechLoadRequestFromCharacter(ans, language, patientType, patientGender));
                    }
                }
            }

            // Same question/first-answer pattern as above, applied to this subtree.
            if (runtimeData.CheckUpsById.TryGetValue("946", out CheckUpRef body))
            {
                foreach (CheckUpRef c in body.Children)
                {
                    if (c.Details.IsSome(out string q))
                    {
                        speeches.Add(Speaker.SpeechLoadRequestFromCharacter(q, language, CharacterType.Doctor, doctorGender));
                    }
                    CheckUpRef answer = c.Children.FirstOrDefault();
                    if (answer != null && answer.Details.IsSome(out string ans))
                    {
                        speeches.Add(Speaker.SpeechLoadRequestFromCharacter(ans, language, patientType, patientGender));
                    }
                }
            }

            // This subtree can nest follow-up questions, so it is walked recursively rather than
            // one level deep.
            if (runtimeData.CheckUpsById.TryGetValue("2732", out CheckUpRef baseComplaints))
            {
                speeches.AddRange(GetComplaints(baseComplaints, language, CharacterType.Doctor, doctorGender, patientType, patientGender));
            }

            // Resets the bar to zero so progress from an earlier load does not carry over.
            if (!background)
            {
                _loading.SetProgress(string.Empty, 0f);
            }
            // The callbacks fire per loaded audio hash and per progress percentage; both are muted
            // in background mode.
            var downloadSpeechResult = await _speaker.PreloadSpeech(speeches, audioHash => {
                if (!background)
                {
                    ShowLoadingLogSignal.Send($"Media \"{audioHash}\" loaded");
                }
            }, progressPercentage => {
                if (!background)
                {
                    _loading.SetProgress("", progressPercentage);
                }
            }, token);

            if (!downloadSpeechResult.IsErr(out Exception downloadSpeechError)) 
                return new SuccessMediaLoadStatus();
            
            // Background callers get a NoInternet failure carrying the error message, with no user
            // prompt.
            if (background)
            {
                return new FailedLoadStatus(downloadSpeechError.Message, FailedLoadStatus.ErrorType.NoInternet);
            }

            Debug.LogError($"[{nameof(DiagnosticController)}] PreloadSpeech failed, user will decide further action. Error: {downloadSpeechError}");
            int userAction = await ShowPromptWindow();

            // Choosing 2 turns the failed preload into a success, so the scenario continues
            // without the missing audio.
            return userAction switch
            {
                1 => new FailedLoadStatus(string.Empty, FailedLoadStatus.ErrorType.UserStopped),
                2 => new SuccessMediaLoadStatus(),
                3 => new FailedLoadStatus(string.Empty, FailedLoadStatus.ErrorType.UserRestart),
                _ => throw new Exception(),
            };
        }

        /// <summary>
        /// The question's own details become a doctor line. At level 1 the answers sit one layer
        /// deeper (grandchildren); otherwise they are direct children. Each answer's children are
        /// treated as follow-up questions and recursed into. Example: a level-1 question Q whose
        /// child group holds answers A1 and A2, with A1 owning follow-up Q2, yields Q, A1, A2, then
        /// Q2 and its answers. Recursion stops when answers have no children.
        /// </summary>
        private static List<SpeechLoadRequest> GetComplaints(
            CheckUpRef question, 
            LanguageModel language, 
            CharacterType doctorType,
            CharacterGender doctorGender,
            CharacterType patientType,
            CharacterGender patientGender)
        {
            List<SpeechLoadRequest> result = new List<SpeechLoadRequest>();

            if (question.Details.IsSome(out string doc))
            {
                result.Add(Speaker.SpeechLoadRequestFromCharacter(
                    doc, language, doctorType, doctorGender));
            }

            List<CheckUpRef> answers;
            if (question.Level == 1)
            {
                answers = question.Children.SelectMany(c => c.Children).ToList();
            }
            else
            {
                answers = question.Children;
            }

            result.AddRange(answers
                .Where(a => a.Details.IsSome())
                .Select(answer => Speaker.SpeechLoadRequestFromCharacter(
                    answer.Details.Unwrap(), language, patientType, patientGender)));

            result.AddRange(answers.SelectMany(a => a.Children).SelectMany(q => GetComplaints(q, language, 
                doctorType, doctorGender, patientType, patientGender)));

            return result;
        }

        /// <summary>
        /// Media is keyed by check-up id, so each id contributes at most one file. Scenario entries
        /// win over instrument and default ones because those are only added for ids not yet
        /// present.
        /// </summary>
        public async UniTask<IMediaLoadStatus> PreDownloadMediaFiles(ScenarioRuntimeData runtimeData, Opt<IMediaWarmupService> mediaWarmupServiceOpt, System.Threading.CancellationToken token)
        {
            Dictionary<string, MediaFileRef> mediaFileRefs = runtimeData.CheckUpsById
                .Where(kvp => kvp.Value.MediaFile.IsSome())
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value.MediaFile.Unwrap());

            // Captured before the additions below so the log can split the total by source.
            int scenarioMediaCount = mediaFileRefs.Count;

            Dictionary<string, CheckUpRef> checkUpsById = _dbRef.CheckUpsRef.CheckUpsById;

            // These ids are resolved against the database check-ups, not the scenario, and are
            // added only when the scenario lacks them; if the scenario already has "7762", that id
            // is skipped and instrumentCount stays lower.
            var instrumentPushIds = new List<string>
            {
                "7762",
                "7787",
                "7805",
                "7768",
                "7770",
                "7766"
            };
            int instrumentCount = 0;
            foreach (string instrumentPushId in instrumentPushIds)
            {
                if (!mediaFileRefs.ContainsKey(instrumentPushId) && checkUpsById.TryGetValue(instrumentPushId, out CheckUpRef instrument) 
                    && instrument.MediaFile.IsSome(out MediaFileRef instrumentMedia))
                {
                    mediaFileRefs.Add(instrumentPushId, instrumentMedia);
                    instrumentCount++;
                }
            }

            var defaultCheckupCount = 0;
            // Every check-up flagged IsDefault in the database is added too, again only when its
            // id is not already present.
            foreach (CheckUpRef defaultCheckup in checkUpsById.Values.Where(c => c.IsDefault))
            {
                if (!mediaFileRefs.ContainsKey(defaultCheckup.Id) &&
                    defaultCheckup.MediaFile.IsSome(out MediaFileRef defaultMedia))
                {
                    mediaFileRefs.Add(defaultCheckup.Id, defaultMedia);
                    defaultCheckupCount++;
                }
            }

            // The total equals the dictionary size, since each counter increment pairs with
            // exactly one Add.
            Debug.Log($"[{nameof(DiagnosticController)}] Loading media: [total count={scenarioMediaCount + instrumentCount + defaultCheckupCount}], [scenario={scenarioMediaCount}], [instrument={instrumentCount}], [default={defaultCheckupCount}]");

            // Each media ref is turned into an update config using the books section of the S3
            // config.
            List<FileUpdateConfig> fileUpdateConfigs = mediaFileRefs.Values
                .Select(m => m.GetFileUpdateConfig(_s3ConfigProvider.S3Config.BooksConfig)).ToList();
            // Here the presence of a warm-up service decides whether progress UI and the failure
            // prompt are used, the role the background flag plays in PreDownloadSpeech.
            bool useLoading = mediaWarmupServiceOpt.IsSome();
            if (useLoading)
            {
                _loading.SetProgress(string.Empty, 0f);
                ShowLoadingLogSignal.Send("Awaiting media loading");
            }
            Res updateMediaResult = await MediaBatchFileUpdater.UpdateFiles(_apiAccessProvider.GetApiAccess(), fileUpdateConfigs, remotePath =>
            {
                if (useLoading)
                {
                    ShowLoadingLogSignal.Send($"\"{remotePath}\" loaded");
                }
            }, percentage =>
            {
                if(useLoading)
                {
                    _loading.SetProgress("", percentage);
                }
            }, token);
            
            // Warm-up runs before the download result is checked, so it also happens after a
            // failed download.
            if (mediaWarmupServiceOpt.IsSome(out IMediaWarmupService mediaWarmupService))
            {
                await mediaWarmupService.Warm(mediaFileRefs.Values.ToHashSet(), token);
            }
            
            
            if (!updateMediaResult.IsErr(out Exception downloadMediaError))
                return new SuccessMediaLoadStatus();
            
            // Without a warm-up service the failure is returned as NoInternet, without prompting.
            if (!useLoading)
            {
                return new FailedLoadStatus(downloadMediaError.Message, FailedLoadStatus.ErrorType.NoInternet);
            }

            Debug.LogError($"Failed to download media files: {downloadMediaError}");
            int userAction = await ShowPromptWindow();

            return userAction switch
            {
                1 => new FailedLoadStatus(string.Empty, FailedLoadStatus.ErrorType.UserStopped),
                2 => new SuccessMediaLoadStatus(),
                3 => new FailedLoadStatus(string.Empty, FailedLoadStatus.ErrorType.UserRestart),
                _ => throw new Exception(),
            };
        }

        /// <summary>
        /// The button callbacks write into a shared Box. WaitUntil polls until a button sets a
        /// non-zero value, so only 1, 2 or 3 can be returned. There is no cancellation token, so
        /// this waits until the user presses a button.
        /// </summary>
        private static async UniTask<int> ShowPromptWindow()
        {
            var resultCode = new Box<int>(0);
            ShowWarningSignal.Send(new Warning3Config(
                new WarningTextConfig(TextData.Get(423)),
                new WarningButtonConfig(TextData.Get(424), () => { resultCode.value = 1; }),
                new WarningButtonConfig(TextData.Get(425), () => { resultCode.value = 2; }),
                new WarningButtonConfig(TextData.Get(426), () => { resultCode.value = 3; }))
            );
            await UniTask.WaitUntil(() => resultCode.value != 0);
            return resultCode.value;
        }
    }
}
