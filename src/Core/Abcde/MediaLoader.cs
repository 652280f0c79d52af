/*
 * Prepares a scenario's audio and media before it starts. Load builds text-to-speech requests for
 * the briefing, grading hints (not in exam mode) and the complaint tree, and preloads them through
 * the Speaker. It then downloads every check-up media file and can warm those files through an
 * optional service. Progress and log lines go to the optional loading screen and the loading log
 * signal. A failed speech step returns at once, before any media work.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Api.Files.Download;
using Core.Api.Tts;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Loading;
using Core.PF.TitleData;
using Core.Signals;
using Core.SpeechKit;
using Core.Abcde.Diagnostic;
using Core.Abcde.Grading;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;

namespace Core.Abcde
{
    public class MediaLoader
    {
        private readonly ScenarioSelectorData _scenario;
        private readonly Opt<CaseMode> _caseMode;
        private readonly DiagnosticData  _diagnosticData;
        private readonly Speaker _speaker;
        private readonly GradingManager _gradingManager;
        private readonly IS3ConfigProvider _s3ConfigProvider;
        private readonly Opt<ILoading> _loadingOpt;
        private readonly LanguageModel _language;
        private readonly IApiAccessProvider _apiAccessProvider;

        public MediaLoader(
            ScenarioSelectorData scenario,
            Opt<CaseMode> caseMode,
            DiagnosticData diagnosticData,
            Speaker speaker,
            GradingManager gradingManager,
            IS3ConfigProvider s3ConfigProvider,
            Opt<ILoading> loadingOpt,
            LanguageModel language,
            IApiAccessProvider apiAccessProvider)
        {
            _scenario = scenario;
            _caseMode = caseMode;
            _diagnosticData = diagnosticData;
            _speaker = speaker;
            _gradingManager = gradingManager;
            _s3ConfigProvider = s3ConfigProvider;
            _loadingOpt = loadingOpt;
            _language = language;
            _apiAccessProvider = apiAccessProvider;
        }

        public async UniTask<Res> Load(Opt<IMediaWarmupService> mediaWarmupServiceOpt,
            CancellationToken cancellationToken)
        {
            var speechLoadRequests = GetSpeechLoadRequests();

            // The title is looked up by numeric id in TextData.
            _loadingOpt.IfSome(l => l.SetTitle(TextData.Get(584)));

            var speechLoadResult = await _speaker.PreloadSpeech(speechLoadRequests,
                audioPath => ShowLoadingLogSignal.Send($"Speech loaded: {audioPath}"),
                progressPercentage => _loadingOpt.IfSome(l => l.SetProgress("", progressPercentage)),
                cancellationToken);
            
            var intermediateResult = speechLoadResult;
            
            // The wait observes the same cancellation token, so a cancelled load throws here.
            await UniTask.WaitUntil(() => intermediateResult is not null, cancellationToken: cancellationToken);

            if (intermediateResult.IsErr())
            {
                return intermediateResult;
            }

            var fileUpdateConfigs = GetMediaUpdateConfigs();

            var mediaLoadResult = await MediaBatchFileUpdater.UpdateFiles(_apiAccessProvider.GetApiAccess(), fileUpdateConfigs,
                mediaPath => ShowLoadingLogSignal.Send($"Media loaded: {mediaPath}"),
                progressPercentage => _loadingOpt.IfSome(l => l.SetProgress("", progressPercentage)),
                cancellationToken);

            // The media result replaces the speech result and is what the caller receives. Warmup
            // below runs whether or not the media update succeeded.
            intermediateResult = mediaLoadResult;

            if (mediaWarmupServiceOpt.IsSome(out var mediaWarmupService))
            {
                // ToHashSet removes duplicate file references shared by several check-ups, so each
                // file is warmed once. The download config list above is not deduplicated.
                var mediaFileRefs = _diagnosticData.ScenarioRuntimeData.CheckUpsById.Values
                    .Where(c => c.MediaFile.IsSome())
                    .Select(c => c.MediaFile.Unwrap())
                    .ToHashSet();

                await mediaWarmupService.Warm(mediaFileRefs, cancellationToken);
            }

            return intermediateResult;
        }

        private List<FileUpdateConfig> GetMediaUpdateConfigs()
        {
            var result = new List<FileUpdateConfig>();
            var config = _s3ConfigProvider.S3Config.BooksConfig;

            foreach (var node in _diagnosticData.ScenarioRuntimeData.CheckUpsById.Values)
            {
                if (node.MediaFile.IsSome(out var mediaFileRef))
                {
                    result.Add(mediaFileRef.GetFileUpdateConfig(config));
                }
            }

            return result;
        }

        private List<SpeechLoadRequest> GetSpeechLoadRequests()
        {
            var result = new List<SpeechLoadRequest>();

            if (_scenario.Briefing.IsSome(out var briefing))
            {
                result.Add(Speaker.SpeechLoadRequestFromCharacter(briefing, _language, CharacterType.student,
                    _speaker.GetCharacterTypeGender(CharacterType.student)));
            }


            // Hints are preloaded when no case mode is set or the mode is anything other than
            // Exam.
            if (!_caseMode.IsSome(out var caseModeValue) || caseModeValue != CaseMode.Exam)
            {
                result.AddRange(_gradingManager.GetAllHints().Select(hint => Speaker.SpeechLoadRequestFromCharacter(hint,
                    _language, CharacterType.student, _speaker.GetCharacterTypeGender(CharacterType.student))));
            }


            // The complaint tree is included only if its root id exists among the scenario's
            // check-ups.
            if (_diagnosticData.ScenarioRuntimeData.CheckUpsById
                .TryGetValue(Status.ComplaintRootCheckUpId, out var complaintsRoot))
            {
                result.AddRange(GetComplaintsSpeechLoadRequests(complaintsRoot));
            }

            return result;
        }

        [Pure]
        private List<SpeechLoadRequest> GetComplaintsSpeechLoadRequests(CheckUpRef node)
        {
            // Voices alternate by depth: the node's own details are spoken by the doctor, its
            // children's details by the patient, and grandchildren recurse back in as doctor
            // lines. For a root with two children each having one child, that gives doctor,
            // patient, doctor, patient, doctor.
            return new List<SpeechLoadRequest>
                {
                    Speaker.SpeechLoadRequestFromCharacter(node.Details.OrElse(string.Empty), _language,
                        CharacterType.doctor, _speaker.GetCharacterTypeGender(CharacterType.doctor))
                }
                .Concat(node.Children.SelectMany(c =>
                {
                    var res = new List<SpeechLoadRequest>
                    {
                        Speaker.SpeechLoadRequestFromCharacter(c.Details.OrElse(string.Empty), _language,
                            CharacterType.patient, _speaker.GetCharacterTypeGender(CharacterType.patient))
                    };
                    // Missing details become an empty string request instead of being skipped.
                    return res.Concat(c.Children.SelectMany(GetComplaintsSpeechLoadRequests));
                }))
                .ToList();
        }
    }
}
