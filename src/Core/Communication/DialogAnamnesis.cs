/*
 * Shows a checklist panel of the root check-up's child questions that have not been asked yet,
 * lets the user pick several, and then plays each picked question as a patient dialog and writes
 * its answer into the disease history. The constructor resolves the root from the scenario's
 * check-up map and seeds ReportAnswers with false for each question's first child. Execute and
 * RegisterExternalAnswer mark questions complete, and Build and SomeQuestionsAvailable filter on
 * that. Build and Execute alternate: after the dialogs end, Build redraws what remains, and once
 * nothing remains it fires the given trigger and reopens the dialog list.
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
    public class DialogAnamnesis
    {
        private readonly int _titleTextDataId;
        private readonly CommunicationModules _modules;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Every direct child of the root, in order; this list never shrinks, and completion is
        /// tracked separately by id.
        /// </summary>
        private readonly List<CheckUpRef> _questions = new List<CheckUpRef>();
        private readonly List<string> _completeQuestionsIds = new List<string>();
        private readonly string _triggerId;
        /// <summary>
        /// Keyed by each question's first child, which serves as its answer; false until the
        /// question is asked here or registered externally.
        /// </summary>
        public readonly Dictionary<CheckUpRef, bool> ReportAnswers = new Dictionary<CheckUpRef, bool>();
        /// <summary>
        /// None when rootId is missing; _questions then stays empty, so the first Build fires the
        /// trigger at once.
        /// </summary>
        public readonly Opt<CheckUpRef> RootCheckUpRef;

        public DialogAnamnesis(CommunicationModules modules, string rootId, int titleTextDataId, string triggerId)
        {
            _modules = modules;
            _triggerId = triggerId;
            _titleTextDataId = titleTextDataId;
            var sessionCheckUps = modules.Data.ScenarioRuntimeData.CheckUpsById;
            if (!sessionCheckUps.TryGetValue(rootId, out var root))
            {
                RootCheckUpRef = Opt<CheckUpRef>.None();
                return;
            }

            RootCheckUpRef = root;

            foreach (var child in root.Children)
            {
                _questions.Add(child);
                // First() needs every question to have at least one child, or it throws
                // InvalidOperationException.
                ReportAnswers[child.Children.First()] = false;
            }
        }

        public bool SomeQuestionsAvailable() => _questions.Any(q => !_completeQuestionsIds.Contains(q.Id));

        /// <summary>
        /// The source is never recreated, so after this the instance should not start more dialogs.
        /// </summary>
        public void Cancel()
        {
            _cts.Cancel();
            _cts.Dispose();
        }

        public void Build(UniversalPanelDialogBuilderPayload p)
        {
            // With every question done, the trigger fires and the dialog list reopens instead of
            // an empty panel being drawn.
            if (!SomeQuestionsAvailable())
            {
                _modules.ProgressTracker.TriggerProcessor.RegisterTriggerInvoke(_triggerId, true, true, true);
                p.ReopenDialogs();
                return;
            }

            // Filled by the loop below; both footer callbacks read the toggles' Active state at
            // click time, not when Build runs.
            var buttonsToQuestions = new Dictionary<ToggleTextButton, CheckUpRef>();

            p.Vc.CleanContent();
            // Both footer buttons submit the active toggles' questions; the first runs Execute
            // with silent false, the second with silent true.
            p.Vc.ShowBegin(TextData.Get(_titleTextDataId), null, () => { p.Vc.NavigateTo("back"); }, new TextButtonConfig(TextData.Get(358),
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

            foreach (var question in _questions.Where(q => !_completeQuestionsIds.Contains(q.Id)))
            {
                var button = p.Vc.InstantiateInContent<ToggleTextButton>(p.Vc.toggleTextButtonPrefab);
                buttonsToQuestions.Add(button, question);
                button.SetText(question.Details.OrElse(question.Id));
                // Switching a toggle on enables the footer; switching one off disables it only
                // when no toggle is still active.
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
            // An empty selection records nothing and leaves the panel open.
            if (questions.IsNullOrEmpty())
                return;

            // Completion and answers are recorded before any dialog plays.
            _completeQuestionsIds.AddRange(questions.Select(q => q.Id));
            questions.ForEach(q => ReportAnswers[q.Children.First()] = true);

            p.Vc.ExternalClose();

            _modules.CommunicationView.LockUI();
            _modules.MessageHintController.SkipCurrentAction();
            _modules.PatientController.SetSkipDialogModeEnabled(silent);

            // Dialogs run one at a time; each complaint line is filed under the panel title using
            // the answer's id and name.
            foreach (var q in questions)
            {
                var a = q.Children.First();
                _modules.DiseaseHistory.UpdateComplaint(TextData.Get(_titleTextDataId), a.Id, a.Name);

                await _modules.PatientController.StartDialogAsync(q.Id, q.Details.OrElse(string.Empty), a.Details.OrElse(string.Empty), true, _cts.Token);
            }

            // Rebuild is not awaited; Build then either redraws the remaining questions or, when
            // none remain, fires the trigger.
            _modules.DiseaseHistory.Rebuild()
                .Forget();
            _modules.DiseaseHistory.ToggleVisibility(true);
            _modules.CommunicationView.UnlockUI();
            _modules.PatientController.SetSkipDialogModeEnabled(false);
            Build(p);
        }

        /// <summary>
        /// Records an answer obtained elsewhere; a repeated id is ignored, and unlike Build it
        /// neither redraws the panel nor reopens dialogs.
        /// </summary>
        public void RegisterExternalAnswer(CheckUpRef anamnesisCheckUp)
        {
            if (_completeQuestionsIds.Contains(anamnesisCheckUp.Id)) return;

            _completeQuestionsIds.Add(anamnesisCheckUp.Id);
            ReportAnswers[anamnesisCheckUp.Children.First()] = true;
         
            if (!SomeQuestionsAvailable())
            {
                _modules.ProgressTracker.TriggerProcessor.RegisterTriggerInvoke(_triggerId, true, true, true);
            }
        }
    }
}
