/*
 * Runs one anamnesis section for a subclass that supplies the root check-up and the trigger id.
 * InitWindow turns each not-yet-asked child of the root into a checkbox. Asking one records all
 * its answers, shows them on the tablet, and plays the doctor–patient dialog when a patient
 * exists. Questions from the chat enter through RegisterExternalAnswer. After each ask, the
 * trigger is registered once no question of the current window is unasked. Awake must run before
 * InitWindow, since it supplies the DiagnosticController; Clean drops all progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.Data.CheckTable;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Diagnostic
{
    /// <summary>
    /// Shared work of the two anamnesis sections: every child of the root is a question whose
    /// children are the patient's answers. When every question was asked the section's trigger
    /// is registered.
    /// </summary>
    public abstract class AnamnesisSelectorControllerBase : MonoBehaviour
    {
        /// <summary>
        /// Answer ids in the order recorded, without duplicates, shared by all questions of the
        /// section.
        /// </summary>
        public readonly List<string> passedAnswers = new();
        /// <summary>
        /// Set by any ask; cleared when the section completes or on Clean.
        /// </summary>
        public bool IsAnyAnswerChosen { get; private set; }

        protected abstract string RootId { get; }
        protected abstract string TriggerId { get; }

        /// <summary>
        /// Survives InitWindow, so a reopened window skips questions already asked, while
        /// _questions is rebuilt for each window.
        /// </summary>
        private readonly HashSet<string> _askedQuestionIds = new();
        private readonly List<CheckUpRef> _questions = new();
        private Action<string> _showInIPad;
        private Func<CheckUpRef, UniTask<bool>> _syncWindow;
        protected DiagnosticController DiagnosticController;

        protected void Awake()
        {
            DiagnosticController = GetComponent<DiagnosticController>();
        }

        protected void InitWindow(Action<CheckUpRef, Func<CancellationToken, UniTask>> generateCheckButton,
            Action<string> showInIPad, Func<CheckUpRef, UniTask<bool>> syncWindow)
        {
            _showInIPad = showInIPad;
            _syncWindow = syncWindow;
            _questions.Clear();
            // Without the root in the case, no checkbox is made and _questions stays empty.
            if (!DiagnosticController.RuntimeData.CheckUpsById.TryGetValue(RootId, out var root))
                return;

            foreach (var question in root.Children.Where(q => !_askedQuestionIds.Contains(q.Id)))
            {
                _questions.Add(question);
                generateCheckButton(question, token => AskQuestion(question, token));
            }
        }

        private async UniTask AskQuestion(CheckUpRef question, CancellationToken token)
        {
            var answers = RecordAnswers(question);
            var patient = DiagnosticController.assets.patientController;
            if (patient != null)
            {
                var playerText = question.Details.OrElse(string.Empty);
                // Answer details failing IsCorrect are left out, and the rest are joined with
                // spaces into one patient line.
                var patientText = string.Join(" ", answers.Select(a => a.Details.OrElse(string.Empty)).Where(t => t.IsCorrect()));
                await patient.StartDialogAsync(question.Id, playerText, patientText, false, token);
            }

            // Completion is checked only after the dialog has been awaited.
            CompleteIfNothingLeft();
        }

        private List<CheckUpRef> RecordAnswers(CheckUpRef question)
        {
            _askedQuestionIds.Add(question.Id);
            IsAnyAnswerChosen = true;
            // An answer already passed is neither added nor shown again.
            foreach (var answer in question.Children.Where(a => !passedAnswers.Contains(a.Id)))
            {
                passedAnswers.Add(answer.Id);
                _showInIPad?.Invoke(answer.Name);
            }

            return question.Children;
        }

        private void CompleteIfNothingLeft()
        {
            // Only questions from the last InitWindow count. With an empty list (no InitWindow
            // yet, or no root), any recorded question completes the section at once.
            if (_questions.Any(q => !_askedQuestionIds.Contains(q.Id)))
                return;

            IsAnyAnswerChosen = false;
            DiagnosticController.checkTableController.RegisterTriggerInvoke(TriggerId);
        }

        /// <summary>
        /// Registers a question asked outside the window (the chat): its checkbox is played
        /// silently when it has one, otherwise its answers are recorded directly.
        /// </summary>
        public async UniTask RegisterExternalAnswer(CheckUpRef anamnesisCheckUp)
        {
            if (_askedQuestionIds.Contains(anamnesisCheckUp.Id))
                return;

            // A true result means the window handled the question itself, so nothing is recorded
            // here.
            if (_syncWindow != null && await _syncWindow(anamnesisCheckUp))
                return;

            RecordAnswers(anamnesisCheckUp);
            CompleteIfNothingLeft();
        }

        /// <summary>
        /// The expected answers of the section: every answer of every question. None when the
        /// case has no such questions.
        /// </summary>
        public Opt<Trigger> GetCorrectTrigger()
        {
            if (!DiagnosticController.RuntimeData.CheckUpsById.TryGetValue(RootId, out var root) || root.Children.Count == 0)
                return Opt<Trigger>.None();

            // Example: question "Q" with answers "a" and "b" gives "Q:\n   a\n   b", with a blank
            // line between questions.
            var text = string.Join("\n\n", root.Children.Select(q =>
                q.Name + ":" + string.Concat(q.Children.Select(a => "\n   " + a.Name))));
            var expected = root.Children.SelectMany(q => q.Children).Select(a => a.Id).ToList();
            return new Trigger(TriggerId, text, expected, root);
        }

        public void Clean()
        {
            passedAnswers.Clear();
            _askedQuestionIds.Clear();
            _questions.Clear();
            IsAnyAnswerChosen = false;
            _showInIPad = null;
            _syncWindow = null;
        }
    }
}
