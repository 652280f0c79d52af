/*
 * Asks a language model to map a question and answer pair to a check-table category and a data
 * value. Init picks the model and gathers the talk lines and four check-up subtrees. It then fills
 * a stored prompt text with one generated block for each of categories 1 to 5 and adds that text
 * as the system message. Send posts each pair, and ProcessResponse parses the reply and raises
 * OnSuccess or OnFailure. DirectTalkDataProcess skips the model and reports category 1 for a known
 * speech. Init must run first, because Send and DirectTalkDataProcess both use the state it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.ArtificialIntelligence;
using Core.Blackout;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.Data.Report;
using Core.Utils;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Core.Diagnostic.Data.AiChat
{
    public sealed class ReportCheckTableProcessor : IDisposable
    {
        private readonly LargeLanguageModelProvider _llmProvider;
        private readonly DbRef _dbRef;

        private ApiLargeLanguageModel _llm;
        /// <summary>
        /// Holds one entry per check-table action whose menu is 1 or 2 and which has no triggers; a
        /// missing speech or answer is stored as an empty string.
        /// </summary>
        private List<(string checkUpId, string speech, string answer)> _talkData;
        private CheckUpRef _mainStatusComplaintCheckUpRef;
        private CheckUpRef _mainStatusDiseaseAnamnesisCheckUpRef;
        private CheckUpRef _mainStatusLifeAnamnesisCheckUpRef;
        private CheckUpRef _mainStatusConversationCheckUpRef;
        /// <summary>
        /// Belongs to the latest Send; a new Send, Init or Dispose cancels its token.
        /// </summary>
        private CancellationTokenSource _cts;

        public event Action<int, string> OnSuccess;
        public event Action<Exception> OnFailure;

        public ReportCheckTableProcessor(LargeLanguageModelProvider llmProvider, DbRef dbRef)
        {
            _llmProvider = llmProvider;
            _dbRef = dbRef;
        }

        public Res Init(Books.V2.Source.CheckTable checkTable, ScenarioRuntimeData runtimeData, bool olympiadMode)
        {
            // Cancels the token of any pending Send before the model and system prompt are
            // replaced.
            _cts?.Cancel();

            if (olympiadMode)
            {
                // The olympiad model is taken as returned, with no error result, unlike the
                // GetModel path below.
                _llm = _llmProvider.GetOlympiadModel();
            }
            else
            {
                if (_llmProvider.GetModel("report-check-table").IsErr(out var err, out _llm))
                    return err;
            }

            // Must be filled before GenerateSystemPrompt runs, because the category 1 block is
            // built from this list.
            _talkData = checkTable.Actions
                .Where(action => action.Menu.IsSome(out var menu) &&
                                 menu is 1 or 2 &&
                                 !action.HasAnyTriggers)
                .Select(y => (y.RuntimeId, y.Speech.OrElse(string.Empty), y.Answer.OrElse(string.Empty))).ToList();

            // A missing ID leaves the field null, and the matching prompt block then becomes "-".
            _mainStatusComplaintCheckUpRef = runtimeData.CheckUpsById.GetValueOrDefault("2732");
            _mainStatusDiseaseAnamnesisCheckUpRef = runtimeData.CheckUpsById.GetValueOrDefault("946");
            _mainStatusLifeAnamnesisCheckUpRef = runtimeData.CheckUpsById.GetValueOrDefault("945");
            _mainStatusConversationCheckUpRef = runtimeData.CheckUpsById.GetValueOrDefault("11180");

            if (GenerateSystemPrompt(runtimeData).IsErr(out var err1, out var systemPromptValue))
                return err1;

            Debug.Log("[T] System prompt for check table (analysis)");
            Debug.Log(systemPromptValue);

            _llm.AddSystemMessage(systemPromptValue);
            return Res.Ok();
        }

        /// <summary>
        /// Both tags are replaced with the same TextData entry, so no raw tag reaches the prompt
        /// lines.
        /// </summary>
        private static string ReplaceTags(string raw)
        {
            return raw.Replace("<patientName translate=\"no\">", TextData.Get(70))
                .Replace("<doctorName translate=\"no\">", TextData.Get(70));
        }

        public void DirectTalkDataProcess(string substringInDoctorSpeech)
        {
            // Contains is ordinal and case-sensitive, and the first match wins; with no match,
            // FirstOrDefault yields the default tuple whose three fields are all null.
            var talkData = _talkData.FirstOrDefault(d => d.speech.Contains(substringInDoctorSpeech));
            if (talkData.checkUpId is null && talkData.speech is null && talkData.answer is null)
            {
                Debug.LogError(
                    $"[ReportCheckTableProcessor] Failed to execute direct talk data process: failed to find substring in doctor speech {substringInDoctorSpeech}");
                return;
            }

            // Category 1 is the talk category of the system prompt, so this result has the same
            // shape as a parsed model reply for a talk line.
            OnSuccess?.Invoke(1, talkData.checkUpId);
        }

        public async UniTaskVoid Send(string question, string answer)
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            Debug.Log($"[ReportCheckTableProcessor] Send: {question} {answer}");

            // For the question "Do you smoke?" and the answer "No", the model receives "- Do you
            // smoke?\n- No".
            if ((await _llm.Send($"- {question}\n- {answer}", _cts.Token))
                .IsErr(out var err, out var responseValue))
            {
                OnFailure?.Invoke(err);
                return;
            }

            ProcessResponse(responseValue);
        }

        private void ProcessResponse(string response)
        {
            Debug.Log($"[ReportCheckTableController] ProcessResponse: {response}");
            // Only the first match is used: for the reply "ok <3><946>" group 1 is "3" and group 2
            // is "946", which become category 3 and data "946".
            var match = new System.Text.RegularExpressions.Regex("<(\\d+)><([^>]+)>").Match(response);
            if (!match.Success)
            {
                OnFailure?.Invoke(
                    new Exception($"[ReportCheckTableProcessor] ProcessResponse: Invalid response format: {response}"));
                return;
            }

            // The regex only allows digits, so this fails only when the digits overflow int, as
            // with "99999999999".
            if (!int.TryParse(match.Groups[1].Value, out var category))
            {
                OnFailure?.Invoke(
                    new Exception($"[ReportCheckTableProcessor] ProcessResponse: Invalid response format: {response}"));
                return;
            }


            var data = match.Groups[2].Value;
            OnSuccess?.Invoke(category, data);
        }

        public ApiLargeLanguageModel GetModel() => _llm;

        /// <summary>
        /// Fails unless the scenario names an analysis prompt and the source loader holds a prompt
        /// with that ID.
        /// </summary>
        private Res<string> GenerateSystemPrompt(ScenarioRuntimeData runtimeData)
        {
            if (!runtimeData.PromptAnalysisId.IsSome(out var analysisPromptId))
                return Res<string>.Err("PromptAnalysisId not set");

            var systemPromptEntity =
                _dbRef.SourceLoader.Prompts.FirstOrDefault(p => p.Id == analysisPromptId);

            if (systemPromptEntity is null)
                return Res<string>.Err($"PromptAnalysisId not found: {analysisPromptId}");


            var talkCategory = GenerateTalkCategoryForSystemPrompt();
            var complaintCategory = GenerateComplaintCategoryForSystemPrompt();
            var diseaseAnamnesisCategory =
                GenerateAnamnesisCategoryForSystemPrompt(_mainStatusDiseaseAnamnesisCheckUpRef, 3);
            var lifeAnamnesisCategory =
                GenerateAnamnesisCategoryForSystemPrompt(_mainStatusLifeAnamnesisCheckUpRef, 4);
            var conversationCategory = GenerateConversationCategoryForSystemPrompt();

            // No-translate tags are stripped before substitution; a placeholder missing from the
            // stored text just drops that block.
            var result =
                DialogProcessor.RemoveNoTranslateTags(systemPromptEntity.PromptText)
                    .Replace("{talkCategory}", talkCategory)
                    .Replace("{complaintCategory}", complaintCategory)
                    .Replace("{diseaseAnamnesisCategory}", diseaseAnamnesisCategory)
                    .Replace("{lifeAnamnesisCategory}", lifeAnamnesisCategory)
                    .Replace("{conversationCategory}", conversationCategory);

            return Res<string>.Ok(
                result
            );
        }

        /// <summary>
        /// Each child adds its ID, its own details and the details of its first child, so every
        /// child needs at least one child or First throws.
        /// </summary>
        private static string GenerateAnamnesisCategoryForSystemPrompt(CheckUpRef mainStatusCheckUp, int category)
        {
            if (mainStatusCheckUp is null)
            {
                return "-";
            }

            var result = $"{TextData.Get(667)} {category}\n";

            foreach (var child in mainStatusCheckUp.Children)
            {
                result += $"{TextData.Get(666)} = {child.Id}\n";
                result += $"- '{child.Details.OrElse(string.Empty)}'\n";
                result += $"- '{child.Children.First().Details.OrElse(string.Empty)}'\n";
            }

            return result;
        }

        private string GenerateTalkCategoryForSystemPrompt()
        {
            if (_talkData.IsNullOrEmpty())
            {
                return "-";
            }

            var result = TextData.Get(667) + " 1\n";

            foreach (var (checkUpId, speech, answer) in _talkData)
            {
                // Each talk line becomes three lines: the check-up ID, the doctor speech and the
                // patient answer, with both text lines passed through ReplaceTags.
                result += $"{TextData.Get(666)} = {checkUpId}\n- '{ReplaceTags(speech)}'\n- '{ReplaceTags(answer)}'\n";
            }

            return result;
        }

        private string GenerateConversationCategoryForSystemPrompt()
        {
            if (_mainStatusConversationCheckUpRef is null)
            {
                return "-";
            }

            var result = $"{TextData.Get(667)} 5\n";
            // Walks alternate levels breadth-first. For root → A → (a1, a2) → x, A is written with
            // its details, then a line with the details of a1 and a2 joined by ". ", and then x is
            // queued as the next entry.
            var queue = new Queue<CheckUpRef>();
            _mainStatusConversationCheckUpRef.Children.ForEach(queue.Enqueue);

            while (queue.Count > 0)
            {
                var child = queue.Dequeue();
                result += $"{TextData.Get(666)} = {child.Id}\n";
                result += $"- '{child.Details.OrElse(string.Empty)}'\n";
                var children = child.Children;
                var details = string.Join(". ", children.Select(a => a.Details.OrElse(string.Empty)));
                result += $"- '{details}'\n";
                children.SelectMany(a => a.Children).ForEach(queue.Enqueue);
            }

            return result;
        }

        private string GenerateComplaintCategoryForSystemPrompt()
        {
            if (_mainStatusComplaintCheckUpRef is null)
                return "-";

            var result = TextData.Get(667) + " 2\n";

            // The subtree root comes first, with its details and then the details of all its
            // grandchildren joined by ", ".
            result += $"{TextData.Get(666)} = {_mainStatusComplaintCheckUpRef.Id}\n ";
            result += $"- '{_mainStatusComplaintCheckUpRef.Details.OrElse(string.Empty)}'\n";
            result += $"- '{string.Join(", ", _mainStatusComplaintCheckUpRef.Children.SelectMany(x => x.Children).Select(x => x.Details.OrElse(string.Empty)))}'\n";

            // Each great-grandchild of the root starts a chain that is written as pairs of
            // entries.
            foreach (var child in _mainStatusComplaintCheckUpRef.Children)
            foreach (var grandChild in child.Children)
            foreach (var greatGrandChild in grandChild.Children)
            {
                CheckUpRef current = greatGrandChild;

                while (current is not null)
                {
                    // First throws if current has no children, so every chain node must have a
                    // child.
                    var next = current.Children.First();
                    result += $"{TextData.Get(666)} = {current.Id}\n";
                    result += $"- '{current.Details.OrElse(string.Empty)}'\n";
                    result += $"- '{next.Details.OrElse(string.Empty)}'\n";

                    // Moves two levels down: the first grandchild of current, or null to end the
                    // chain.
                    current = next.Children.FirstOrDefault();
                }
            }

            return result;
        }


        public void Dispose()
        {
            // Cancels any pending Send before the token source is released.
            _cts?.Cancel();
            _cts?.Dispose();
        }
    }
}
