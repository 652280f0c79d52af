/*
 * Sends player questions to an LLM that has been primed with a patient-behaviour system prompt,
 * and sorts each reply into a command, a spoken dialog or a failure. Init picks the model, either
 * the olympiad model or the "dialog" model. It then loads the behaviour prompt template by the
 * scenario's PromptBehaviorId and fills its placeholders. The values come from the patient, the
 * check table's talk actions and several check-up trees, each turned into alternating lines under
 * localized labels 661 and 662. Send relies on Init having set the model and voice config, and
 * reports each reply through one of three events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Core.ArtificialIntelligence;
using Core.Blackout;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Unit = Core.Common.Unit;
using static Core.Books.TextData;

namespace Core.Diagnostic.Data.AiChat
{
    public class DialogProcessor
    {
        public event Action<LlmTtsDialog> OnDialogSuccess;
        public event Action<string> OnCommand;
        public event Action<Exception> OnFailure;

        /// <summary>
        /// Each Send and each Init cancels the previous source; Send then creates a new one.
        /// </summary>
        private CancellationTokenSource _cts;

        private readonly LargeLanguageModelProvider _llmProvider;

        private ApiLargeLanguageModel _llm;
        private readonly DbRef _dbRef;
        private VoiceConfig _patientVoiceConfig;

        public DialogProcessor(LargeLanguageModelProvider llmProvider, DbRef dbRef)
        {
            _llmProvider = llmProvider;
            _dbRef = dbRef;
        }

        public async UniTaskVoid Send(string question)
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            // SendTts receives the voice config that Init stored, so Send needs Init to have run
            // first.
            var searchRes = await _llm.SendTts(question, _patientVoiceConfig);

            if (searchRes.IsErr(out var error, out var dialog))
            {
                OnFailure?.Invoke(error);
                return;
            }

            // A command reply keeps only the text after its last hyphen: "#command-sit" gives
            // "sit", and "#command-open-mouth" gives "mouth".
            if (dialog.Answer.StartsWith("#command-"))
            {
                var command = dialog.Answer.Split('-').Last();
                OnCommand?.Invoke(command);
                return;
            }

            OnDialogSuccess?.Invoke(dialog);
        }

        public Res Init(Core.Books.V2.Source.CheckTable checkTable, ScenarioRuntimeData runtimeData, VoiceConfig patientVoiceConfig,
            bool olympiadMode)
        {
            _cts?.Cancel();
            _patientVoiceConfig = patientVoiceConfig;
            // Olympiad mode takes its model straight from the provider with no error path;
            // otherwise a failed lookup of the "dialog" model is returned as is.
            if (olympiadMode)
            {
                _llm = _llmProvider.GetOlympiadModel();
            }
            else
            {
                if (_llmProvider.GetModel("dialog").IsErr(out var llmErr, out _llm))
                    return llmErr;
            }

            // The system message is added only when the prompt was built; on any earlier error the
            // model is not primed.
            if (GenerateSystemPrompt(checkTable, runtimeData).IsErr(out var error, out string lastResult))
                return error;

            Debug.Log("[T] System prompt for dialogs (behaviour)");
            Debug.Log(lastResult);
            // Prime GPT with system prompt for the dialoqs
            _llm.AddSystemMessage(lastResult);

            return Res.Ok();
        }

        private Res<string> GenerateSystemPrompt(Core.Books.V2.Source.CheckTable checkTable, ScenarioRuntimeData runtimeData)
        {
            // Errors are returned when PromptBehaviorId is unset or no stored prompt has that id.
            if (!runtimeData.PromptBehaviorId.IsSome(out int behaviourPromptId))
                return Res<string>.Err($"PromptBehaviorId not set");
            var promptBehaviour = _dbRef.SourceLoader.Prompts.FirstOrDefault(p => p.Id == behaviourPromptId);
            if (promptBehaviour == null)
                return Res<string>.Err($"PromptBehaviorId not found: {behaviourPromptId}");

            var talkVariables = TalkDataToPromptDetail(checkTable, runtimeData);
            var complaintVariables = ComplaintsToPromptDetail(runtimeData);
            var lifeAnamnesisVariables = LifeAnamnesisToPromptDetail(runtimeData);
            var diseaseAnamnesisVariables = DiseaseAnamnesisToPromptDetail(runtimeData);
            var conversationVariables = ConversationToPromptDetail(runtimeData);
            // The translate="no" attributes are stripped from the template before the placeholders
            // are filled, so the inserted values are never passed through that regex.
            return Res<string>
                .Ok(RemoveNoTranslateTags(promptBehaviour.PromptText)
                    .Replace("{generalInfo}", runtimeData.Patient.GetInfo())
                    .Replace("{name}", runtimeData.Patient.FullName)
                    .Replace("{talk}", talkVariables)
                    .Replace("{complaints}", complaintVariables)
                    .Replace("{lifeAnamnesis}", lifeAnamnesisVariables)
                    .Replace("{diseaseAnamnesis}", diseaseAnamnesisVariables)
                    .Replace("{conversation}", conversationVariables));
        }

        /// <summary>
        /// Uses only check-table actions whose Menu is 1 or 2 and that have no triggers; a missing
        /// speech or answer becomes empty. One action with speech "Hello" and answer "Hi" gives "-
        /// [661]: 'Hello'\n- [662]: 'Hi'\n", and no matching action gives "-".
        /// </summary>
        private static string TalkDataToPromptDetail(Core.Books.V2.Source.CheckTable checkTable, ScenarioRuntimeData runtimeData)
        {
            var actions = checkTable.Actions
                .Where(action =>
                {
                    if (action.Menu.IsSome(out int menu) && (menu == 1 || menu == 2))
                        return !action.HasAnyTriggers;

                    return false;
                })
                .Select(action => (speech: action.Speech.OrElse(string.Empty),
                    answer: action.Answer.OrElse(string.Empty))).ToList();
            if (actions.IsNullOrEmpty())
                return "-";

            var result = string.Empty;
            foreach (var (speech, answer) in actions)
            {
                result +=
                    $"- {Get(661)}: '{ReplaceNameTags(speech, runtimeData)}'\n- {Get(662)}: '{ReplaceNameTags(answer, runtimeData)}'\n";
            }

            return result;
        }

        public static string RemoveNoTranslateTags(string input)
        {
            // The lazy group keeps the tag name and drops the attribute, so <age translate="no">
            // becomes <age>.
            return Regex.Replace(input, "<(.*?) translate=\"no\">", "<$1>");
        }

        private static string ReplaceNameTags(string raw, ScenarioRuntimeData runtimeData)
        {
            // Only the exact tags with translate="no" are replaced: with the patient's full name,
            // localized text 70 and the patient's age.
            return raw.Replace("<patientName translate=\"no\">", runtimeData.Patient.FullName)
                .Replace("<doctorName translate=\"no\">", Get(70))
                .Replace("<age translate=\"no\">", runtimeData.Patient.Age.ToString());
        }

        /// <summary>
        /// Returns "-" when there is no check-up keyed "2732". Otherwise the first pair is the
        /// root's details followed by the details of every grandchild, each on its own line.
        /// </summary>
        private static string ComplaintsToPromptDetail(ScenarioRuntimeData runtimeData)
        {
            if (!runtimeData.CheckUpsById.TryGetValue("2732", out var complaints))
                return "-";

            string result = string.Empty;
            result += $"- {Get(661)}: {complaints.Details.OrElse(string.Empty)}\n";
            result += $"- {Get(662)}: ";
            foreach (CheckUpRef dbRef in complaints.Children)
            {
                foreach (CheckUpRef childRef in dbRef.Children)
                {
                    result += $"{childRef.Details.OrElse(string.Empty)}\n";
                }
            }

            // Each great-grandchild starts a chain. A node p gives a pair with its first child c,
            // and the walk moves on to c's first child, so p→c→p2→c2 gives two pairs. Every p in
            // the chain needs at least one child, because First throws InvalidOperationException
            // on an empty list.
            foreach (CheckUpRef dbRef in complaints.Children)
            {
                foreach (CheckUpRef childRef in dbRef.Children)
                {
                    foreach (CheckUpRef grandChildRef in childRef.Children)
                    {
                        CheckUpRef p = grandChildRef;
                        while (p != null)
                        {
                            CheckUpRef child = p.Children.First();

                            result += $"- {Get(661)}: {p.Details.OrElse(string.Empty)}\n";
                            result += $"- {Get(662)}: {child.Details.OrElse(string.Empty)}\n";

                            // FirstOrDefault returns null once c has no children, which ends the
                            // chain.
                            p = child.Children.FirstOrDefault();
                        }
                    }
                }
            }

            result += "\n";
            return result;
        }

        /// <summary>
        /// Each direct child of the check-up keyed "945" is a question, and its first child is the
        /// answer; First throws if a question has no children.
        /// </summary>
        private static string LifeAnamnesisToPromptDetail(ScenarioRuntimeData runtimeData)
        {
            if (!runtimeData.CheckUpsById.TryGetValue("945", out var anamnesis))
                return "-";
            string result = string.Empty;
            foreach (CheckUpRef checkUpRef in anamnesis.Children)
            {
                result += $"- {Get(661)}: {checkUpRef.Details.OrElse(string.Empty)}\n";
                CheckUpRef child = checkUpRef.Children.First();
                result += $"- {Get(662)}: {child.Details.OrElse(string.Empty)}\n";
            }

            return result;
        }

        /// <summary>
        /// Works like the "945" builder but reads the check-up keyed "946".
        /// </summary>
        private static string DiseaseAnamnesisToPromptDetail(ScenarioRuntimeData runtimeData)
        {
            if (!runtimeData.CheckUpsById.TryGetValue("946", out var anamnesis))
                return "-";
            string result = string.Empty;
            foreach (CheckUpRef checkUpRef in anamnesis.Children)
            {
                result += $"- {Get(661)}: {checkUpRef.Details.OrElse(string.Empty)}\n";
                CheckUpRef child = checkUpRef.Children.First();
                result += $"- {Get(662)}: {child.Details.OrElse(string.Empty)}\n";
            }

            return result;
        }

        /// <summary>
        /// Walks the check-up tree keyed "11180" breadth-first, with levels alternating between
        /// questions and answers. Each question's children are joined with ". " as its answer, and
        /// the children of those answers are queued as the next questions. For example, Q1 with
        /// answers A1 and A2, where A1 has child Q2, gives "Q1" / "A1. A2", then Q2. A question
        /// with no children gets an empty answer.
        /// </summary>
        private static string ConversationToPromptDetail(ScenarioRuntimeData runtimeData)
        {
            if (!runtimeData.CheckUpsById.TryGetValue("11180", out var anamnesis))
                return "-";
            string result = string.Empty;

            var refsToProcess = new Queue<CheckUpRef>();
            anamnesis.Children.ForEach(refsToProcess.Enqueue); // Start with the root's children
            while (refsToProcess.Count > 0)
            {
                var checkUpRef = refsToProcess.Dequeue();
                result += $"- {Get(661)}: {checkUpRef.Details.OrElse(string.Empty)}\n";
                var grandChildren = checkUpRef.Children;
                var texts = grandChildren.Select(a => a.Details.OrElse(string.Empty));
                var finalText = string.Join(". ", texts);
                result += $"- {Get(662)}: {finalText}\n";
                grandChildren.SelectMany(a => a.Children).ForEach(refsToProcess.Enqueue);
            }

            return result;
        }

        /// <summary>
        /// Returns null until Init has assigned a model.
        /// </summary>
        public ApiLargeLanguageModel GetModel()
        {
            return _llm;
        }
    }
}
