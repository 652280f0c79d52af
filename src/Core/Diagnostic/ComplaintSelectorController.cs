using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.Actions;
using Core.Diagnostic.Data.CheckTable;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Diagnostic
{
    /// <summary>
    /// Complaint questions under "2732" form a tree: the doctor asks a question, the patient
    /// answers, and the follow-up questions under those answers become askable. When nothing is
    /// left to ask, "SelectComplaint" is registered.
    /// </summary>
    public class ComplaintSelectorController : MonoBehaviour
    {
        /// <summary>
        /// Ids of the asked complaints and of every answer the patient gave.
        /// </summary>
        public readonly List<string> passedAnswers = new();
        public bool IsAnyAnswerChosen { get; private set; }

        private readonly HashSet<string> _askedQuestionIds = new();
        private readonly HashSet<string> _offeredQuestionIds = new();
        private DiagnosticController _diagnosticController;
        private ScenarioStageDialogComplaint _window;

        private void Awake()
        {
            _diagnosticController = GetComponent<DiagnosticController>();
        }

        public void Init(ScenarioStageDialogComplaint window)
        {
            _window = window;
            _offeredQuestionIds.Clear();
            if (!_diagnosticController.RuntimeData.CheckUpsById.TryGetValue(Config.ComplaintParentId, out var root))
                return;

            OfferQuestion(root);
        }

        /// <summary>
        /// The first level's answers are grouped one level deeper, so its grandchildren are the
        /// answers; every other question answers with its direct children.
        /// </summary>
        private static List<CheckUpRef> GetAnswersForQuestion(CheckUpRef question) =>
            question.Id == Config.ComplaintParentId || question.Level == 1
                ? question.Children.SelectMany(c => c.Children).ToList()
                : question.Children;

        private void OfferQuestion(CheckUpRef question)
        {
            if (_window == null || _askedQuestionIds.Contains(question.Id) || !_offeredQuestionIds.Add(question.Id))
                return;

            _window.GenerateCheckButton(question, token => AskQuestion(question, token));
        }

        private async UniTask AskQuestion(CheckUpRef question, CancellationToken token)
        {
            var answers = RecordAnswers(question);
            var patient = _diagnosticController.assets.patientController;
            if (patient != null)
            {
                var playerText = question.Details.OrElse(string.Empty);
                if (answers.Count == 0)
                    await patient.StartDialogAsync(null, playerText, string.Empty, false, token);

                for (var i = 0; i < answers.Count; i++)
                {
                    await patient.StartDialogAsync(null, i == 0 ? playerText : null,
                        answers[i].Details.OrElse(string.Empty), false, token);
                }
            }

            // Follow-ups unlocked by these answers are offered in the same window.
            foreach (var followUp in answers.SelectMany(a => a.Children))
                OfferQuestion(followUp);

            CompleteIfNothingLeft();
        }

        private List<CheckUpRef> RecordAnswers(CheckUpRef question)
        {
            _askedQuestionIds.Add(question.Id);
            IsAnyAnswerChosen = true;
            var answers = GetAnswersForQuestion(question);
            if (question.Id != Config.ComplaintParentId && !passedAnswers.Contains(question.Id))
                passedAnswers.Add(question.Id);

            foreach (var answer in answers.Where(a => !passedAnswers.Contains(a.Id)))
            {
                passedAnswers.Add(answer.Id);
                _window?.GenerateTextIPad(answer.Name, answer.Id);
            }

            return answers;
        }

        private void CompleteIfNothingLeft()
        {
            if (_offeredQuestionIds.Any(id => !_askedQuestionIds.Contains(id)))
                return;

            IsAnyAnswerChosen = false;
            _diagnosticController.checkTableController.RegisterTriggerInvoke(Config.SelectComplaintTriggerId);
        }

        /// <summary>
        /// Registers a complaint asked outside the window (the chat): its checkbox is played
        /// silently when it has one, otherwise its answers are recorded directly.
        /// </summary>
        public async UniTask RegisterExternalAnswer(CheckUpRef complaintCheckUp)
        {
            if (_askedQuestionIds.Contains(complaintCheckUp.Id))
                return;

            if (_window != null && await _window.TrySyncUiWithRegisteredAnswer(complaintCheckUp))
                return;

            var answers = RecordAnswers(complaintCheckUp);
            foreach (var followUp in answers.SelectMany(a => a.Children))
                OfferQuestion(followUp);

            CompleteIfNothingLeft();
        }

        /// <summary>
        /// The expected answers of the complaint section: every complaint and answer of the case.
        /// None when the case has no complaints.
        /// </summary>
        public Opt<Trigger> GetCorrectTrigger()
        {
            if (!_diagnosticController.RuntimeData.CheckUpsById.TryGetValue(Config.ComplaintParentId, out var root))
                return Opt<Trigger>.None();

            var complaints = root.Children.SelectMany(c => c.Children).ToList();
            if (complaints.Count == 0)
                return Opt<Trigger>.None();

            var text = string.Join("\n", complaints.Select(c => c.Name));
            var expected = complaints.SelectMany(Flatten).Select(c => c.Id).ToList();
            return new Trigger(Config.SelectComplaintTriggerId, text, expected, root);
        }

        private static IEnumerable<CheckUpRef> Flatten(CheckUpRef checkUp) =>
            new[] { checkUp }.Concat(checkUp.Children.SelectMany(Flatten));

        public void Clean()
        {
            passedAnswers.Clear();
            _askedQuestionIds.Clear();
            _offeredQuestionIds.Clear();
            IsAnyAnswerChosen = false;
            _window = null;
        }
    }
}
