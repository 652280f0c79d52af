/*
 * Runs the same pick-and-play panel as DialogAnamnesis, but over a branching tree in which a
 * question unlocks only after every question on its path from the fixed root has been asked. The
 * constructor walks the tree once through FillPrerequisite, storing for each question the ids of
 * the questions above it. UpdateAvailableQuestions recomputes the cached available list after each
 * completion. Execute plays a multi-answer dialog per question, and UpdateDiseaseHistory groups
 * the answers under their level-3 ancestor, producing one history line per ancestor. The
 * "SelectComplaint" trigger fires once nothing is left to ask.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.UI;
using Cysharp.Threading.Tasks;

namespace Core.Communication
{
    public class DialogComplaints
    {
        private readonly CommunicationModules _modules;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly List<string> _completeQuestionsIds = new List<string>();
        public readonly Dictionary<CheckUpRef, bool> ReportAnswers = new Dictionary<CheckUpRef, bool>();
        public readonly Opt<CheckUpRef> RootCheckUpRef;
        /// <summary>
        /// Maps each question to the ids of the questions above it on its path. Example: root R has
        /// an answer whose child is Q1, and Q1 has an answer whose child is Q2; the map holds R→[],
        /// Q1→[R] and Q2→[R, Q1].
        /// </summary>
        private readonly Dictionary<CheckUpRef, List<string>> _questionPrerequisites = new Dictionary<CheckUpRef, List<string>>();
        /// <summary>
        /// A cache that is valid only after UpdateAvailableQuestions has run; Build and
        /// SomeQuestionsAvailable read it directly.
        /// </summary>
        private readonly List<CheckUpRef> _currentAvailableQuestions = new List<CheckUpRef>();
        /// <summary>
        /// Keys are level-3 check-up ids; values are the deeper answers collected under them, in
        /// arrival order.
        /// </summary>
        private readonly Dictionary<string, List<CheckUpRef>> _diseaseHistoryDescriptors = new Dictionary<string, List<CheckUpRef>>();

        public DialogComplaints(CommunicationModules modules)
        {
            _modules = modules;
            var sessionCheckUps = _modules.Data.ScenarioRuntimeData.CheckUpsById;
            if (!sessionCheckUps.TryGetValue("2732", out var root))
            {
                RootCheckUpRef = Opt<CheckUpRef>.None();
                return;
            }

            RootCheckUpRef = root;

            // Only the root's answers are seeded with false below, because at this point the root
            // is the only available question; deeper answers enter ReportAnswers when they are set
            // to true.
            FillPrerequisite(root, sessionCheckUps);

            foreach (var q in _currentAvailableQuestions)
            {
                var answers = GetAnswersForQuestion(q);

                foreach (var answer in answers)
                {
                    ReportAnswers[answer] = false;
                }
            }
        }

        private void FillPrerequisite(CheckUpRef root, Dictionary<string, CheckUpRef> sessionCheckUps)
        {
            _questionPrerequisites[root] = new List<string>();

            var startPre = new List<string>() { root.Id };
            FillPrerequisiteRecursive(startPre);
            UpdateAvailableQuestions();

            // Each child of each answer becomes a question whose prerequisites are the current
            // path. Siblings share one list object, and newPre is a copy, so stored lists are
            // never changed afterwards. Every child id reached must exist in sessionCheckUps.
            void FillPrerequisiteRecursive(List<string> pre)
            {
                var question = sessionCheckUps[pre.Last()];
                var answers = GetAnswersForQuestion(question);

                foreach (var answer in answers)
                {
                    foreach (var child in answer.Children)
                    {
                        _questionPrerequisites[child] = pre;
                        var newPre = new List<string>(pre) { child.Id };
                        FillPrerequisiteRecursive(newPre);
                    }
                }
            }
        }

        private static List<CheckUpRef> GetAnswersForQuestion(CheckUpRef question)
        {
            // A level-1 question's answers are its grandchildren, flattened across all of its
            // children; at any other level they are its direct children.
            if (question.Level != 1) return question.Children;

            return question.Children.SelectMany(c => c.Children).ToList();
        }

        private void UpdateAvailableQuestions()
        {
            _currentAvailableQuestions.Clear();
            // A question is available when it is not complete and every id on its prerequisite
            // path is complete; the root's empty path makes it available until it is asked.
            var newQuestions = _questionPrerequisites
                .Where(q => !_completeQuestionsIds.Contains(q.Key.Id) && q.Value.All(id => _completeQuestionsIds.Contains(id)))
                .Select(q => q.Key);
            _currentAvailableQuestions.AddRange(newQuestions);
        }

        public void Build(UniversalPanelDialogBuilderPayload p)
        {
            if (!SomeQuestionsAvailable())
            {
                _modules.ProgressTracker.TriggerProcessor.RegisterTriggerInvoke("SelectComplaint", true, true, true);
                p.ReopenDialogs();
                return;
            }

            var buttonsToQuestions = new Dictionary<ToggleTextButton, CheckUpRef>();

            p.Vc.CleanContent();
            p.Vc.ShowBegin(TextData.Get(107), null, () => { p.Vc.NavigateTo("back"); }, new TextButtonConfig(TextData.Get(358),
                () =>
                {
                    var questions = buttonsToQuestions.Where(b => b.Key.Active).Select(b => b.Value).ToList();
                    Execute(questions, false, p).Forget();
                }, null),
                new TextButtonConfig(TextData.Get(359),
                    () =>
                    {
                        var questions = buttonsToQuestions.Where(b => b.Key.Active).Select(b => b.Value).ToList();
                        Execute(questions, true, p).Forget();
                    }, null),
                p.OnPanelHide,
                null,
                new Dictionary<string, System.Action> { { "back", p.ReopenDialogs } });

            // Draws the cached list rather than filtering the tree again.
            foreach (var question in _currentAvailableQuestions)
            {
                var button = p.Vc.InstantiateInContent<ToggleTextButton>(p.Vc.toggleTextButtonPrefab);
                buttonsToQuestions.Add(button, question);
                button.SetText(question.Details.OrElse(question.Id));
                button.AssignActions(() => { p.Vc.SetFooterButtonsInteractable(true); },
                    () =>
                    {
                        if (buttonsToQuestions.All(b => !b.Key.Active)) p.Vc.SetFooterButtonsInteractable(false);
                    });
            }

            p.Vc.SetFooterButtonsInteractable(false);
            p.Vc.ShowEnd(this);
        }

        private async UniTask Execute(List<CheckUpRef> questions, bool silent, UniversalPanelDialogBuilderPayload p)
        {
            if (questions.IsNullOrEmpty())
                return;

            _completeQuestionsIds.AddRange(questions.Select(q => q.Id));
            // Recomputed before the dialogs run, so the Build at the end shows any follow-up
            // questions these choices unlock.
            UpdateAvailableQuestions();

            p.Vc.ExternalClose();

            _modules.CommunicationView.LockUI();
            _modules.MessageHintController.SkipCurrentAction();
            _modules.PatientController.SetSkipDialogModeEnabled(silent);

            foreach (var q in questions)
            {
                var answers = GetAnswersForQuestion(q);
                // All of a question's answers are reported true together, and each one is passed
                // to a single multi-answer dialog.
                answers.ForEach(a => ReportAnswers[a] = true);

                UpdateDiseaseHistory(answers);

                await _modules.PatientController.StartMultipleDialogAsync(
                    answers.Select(a => a.Id).ToList(), 
                    q.Details.OrElse(string.Empty),
                    answers.Select(a => a.Details.OrElse(string.Empty)).ToList(),
                    false,
                    _cts.Token);
            }

            // When the last unlocked question has been asked, Build finds the cache empty and
            // fires the trigger.
            _modules.DiseaseHistory.Rebuild()
                .Forget();
            _modules.DiseaseHistory.ToggleVisibility(true);
            _modules.CommunicationView.UnlockUI();
            _modules.PatientController.SetSkipDialogModeEnabled(false);
            Build(p);
        }

        private void UpdateDiseaseHistory(List<CheckUpRef> answers)
        {
            foreach (var answer in answers)
            {
                // Answers that changed nothing are skipped, so the history line is rewritten only
                // when its descriptor group grows or first appears.
                if (!TryUpdateDiseaseHistoryDescriptors(answer).IsSome(out var descriptorId)) continue;

                var descriptors = _diseaseHistoryDescriptors[descriptorId];
                // The name is taken from DbRef, not the session map. Example: a level-3 item named
                // Pain with descriptors Sharp and Night gives "Pain: Sharp. Night"; with no
                // descriptors the text is just "Pain".
                var text = _modules.Data.DbRef.CheckUpsRef.CheckUpsById[descriptorId].Name +
                           (descriptors.Any()
                               ? ": " + string.Join(". ", descriptors.Select(d => d.Name))
                               : string.Empty);
                _modules.DiseaseHistory.UpdateComplaint(TextData.Get(107), descriptorId, text);
            }
        }

        private Opt<string> TryUpdateDiseaseHistoryDescriptors(CheckUpRef patientAnswer)
        {
            // A level-3 answer opens its own group, empty at first, and returns None if that group
            // already exists.
            if (patientAnswer.Level == 3)
            {
                if (!_diseaseHistoryDescriptors.TryAdd(patientAnswer.Id, new List<CheckUpRef>()))
                {
                    return Opt<string>.None();
                }

                return patientAnswer.Id;
            }

            var parentId = patientAnswer.ParentId.Unwrap();

            // Climbs through DbRef parents until it reaches level 3, so each deeper answer must
            // have a level-3 ancestor.
            while (_modules.Data.DbRef.CheckUpsRef.CheckUpsById[parentId].Level != 3)
            {
                parentId = _modules.Data.DbRef.CheckUpsRef.CheckUpsById[parentId].ParentId.Unwrap();
            }

            if (!_diseaseHistoryDescriptors.TryGetValue(parentId, out var descriptors))
            {
                descriptors = new List<CheckUpRef>();
                _diseaseHistoryDescriptors[parentId] = descriptors;
            }

            // A repeated answer returns None, so it is neither duplicated nor rewritten in the
            // history.
            if (descriptors.Any(d => d.Id == patientAnswer.Id)) return Opt<string>.None();

            descriptors.Add(patientAnswer);

            return parentId;
        }

        public bool SomeQuestionsAvailable() => _currentAvailableQuestions.Any();

        public void Cancel()
        {
            _cts.Cancel();
            _cts.Dispose();
        }

        /// <summary>
        /// Records a complaint asked elsewhere: it unlocks follow-ups and marks its answers true,
        /// but it does not touch the disease history or redraw the panel.
        /// </summary>
        public void RegisterExternalAnswer(CheckUpRef complaintCheckUp)
        {
            if (_completeQuestionsIds.Contains(complaintCheckUp.Id)) return;

            _completeQuestionsIds.Add(complaintCheckUp.Id);
            UpdateAvailableQuestions();
            var answers = GetAnswersForQuestion(complaintCheckUp);

            foreach (var a in answers)
            {
                ReportAnswers[a] = true;
            }
            
            if (!SomeQuestionsAvailable())
            {
                _modules.ProgressTracker.TriggerProcessor.RegisterTriggerInvoke("SelectComplaint", true, true, true);
            }
        }
    }
}
