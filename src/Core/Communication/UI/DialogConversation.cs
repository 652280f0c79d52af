/*
 * Presents a patient conversation as selectable questions drawn from a check-up tree, plays the
 * chosen ones as dialogs, and fires progress triggers when a question and all its follow-ups are
 * done. The constructor flattens the tree under a fixed root into a question list and a
 * per-question set of outstanding ids. Build shows the questions currently reachable, while
 * Execute and RegisterExternalAnswer mark questions complete, shrink those sets and fire a trigger
 * for each set that empties. CompleteQuestionsIds is the shared state that decides which questions
 * remain and which follow-ups unlock, and Execute calls Build again to refresh the panel.
 */
namespace Core.Communication.UI
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using Cysharp.Threading.Tasks;
  using Books;
  using Books.V2;
  using Core.UI;
  using Common;
  using UnityEngine;
  using Action = System.Action;

  public class DialogConversation
  {
    private readonly CommunicationModules _modules;
    /// <summary>
    /// Cancelled and disposed by Cancel; its token is passed to every dialog that Execute starts.
    /// </summary>
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();

    public readonly HashSet<string> CompleteQuestionsIds = new HashSet<string>();

    /// <summary>
    /// Maps each question id to the ids still blocking its trigger: itself plus every follow-up
    /// question below it. An entry is removed once its set empties, so each id can reach the
    /// completed list only once.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> _prerequisitesIds = new Dictionary<string, HashSet<string>>();
    private readonly List<CheckUpRef> _allQuestions = new List<CheckUpRef>();
    /// <summary>
    /// Trigger ids from every check table action that has triggers; a completed question fires only
    /// if its trigger name is listed here.
    /// </summary>
    private readonly List<string> _allCheckTableActionActionTriggerIds;
    public readonly Opt<CheckUpRef> CheckUpRoot;

    public DialogConversation(CommunicationModules modules)
    {
      _modules = modules;

      // When the root check-up is missing, setup stops here, leaving the question list and
      // prerequisite map empty.
      if (!modules.Data.ScenarioRuntimeData.CheckUpsById.TryGetValue("11180", out var question))
      {
        CheckUpRoot = Opt<CheckUpRef>.None();
        return;
      }

      CheckUpRoot = question;
      _allCheckTableActionActionTriggerIds = _modules.Data.CheckTableTracker.CheckTable.Actions
        .Select(a => a.ActionTriggers)
        .Where(triggers => triggers.IsSome())
        .SelectMany(triggers => triggers.Unwrap())
        .ToList();

      SetupAllQuestions(question, new List<string>());
    }

    /// <summary>
    /// The tree alternates levels: children of an answer are questions, and children of a question
    /// are answers, so recursion goes through each grandchild. parentsIds holds the ancestor
    /// questions on the path. Example: root, Q1, answer A1, Q2 gives Q1 {Q1, Q2} and Q2 {Q2}.
    /// </summary>
    private void SetupAllQuestions(CheckUpRef answer, List<string> parentsIds)
    {
      foreach (var child in answer.Children)
      {
        _allQuestions.Add(child);
        foreach (var parentId in parentsIds)
          _prerequisitesIds[parentId].Add(child.Id);

        var parentsIdsCopy = new List<string>(parentsIds) { child.Id };

        // Created after the ancestors are updated and before recursing, so descendants find this
        // entry when they add themselves.
        _prerequisitesIds[child.Id] = new HashSet<string> { child.Id };

        foreach (var grandChild in child.Children)
          SetupAllQuestions(grandChild, parentsIdsCopy);
      }
    }

    /// <summary>
    /// Compares counts only, so it relies on completed ids being ids from the question list.
    /// </summary>
    public bool SomeQuestionsAvailable() => _allQuestions.Count != CompleteQuestionsIds.Count;

    public void Cancel()
    {
      _cts.Cancel();
      _cts.Dispose();
    }

    private List<CheckUpRef> DisplayQuestions()
    {
      // A question shows when it is not done and either hangs directly under the root or the
      // question owning its parent answer is complete; the parent answer is looked up to reach
      // that question.
      return _allQuestions.Where(q =>
          !CompleteQuestionsIds.Contains(q.Id)
          && (q.ParentId.Unwrap() == "11180" || CompleteQuestionsIds.Contains(_modules.Data.ScenarioRuntimeData.CheckUpsById[q.ParentId.Unwrap()].ParentId.Unwrap()))
        )
        .ToList();
    }

    public void Build(UniversalPanelDialogBuilderPayload p)
    {
      if (!SomeQuestionsAvailable())
      {
        p.ReopenDialogs();
        return;
      }

      var buttonsToQuestions = new Dictionary<ToggleTextButton, CheckUpRef>();

      p.Vc.CleanContent();
      p.Vc.ShowBegin
      (
        TextData.Get(769),
        null,
        () => p.Vc.NavigateTo("back"),
        new TextButtonConfig(TextData.Get(358), () =>
        {
          // Both footer buttons gather the toggled-on questions; this one plays them normally, and
          // the second plays them in skip-dialog mode.
          var choosenQuestions = buttonsToQuestions
            .Where(b => b.Key.Active)
            .Select(b => b.Value)
            .ToList();
          Execute(choosenQuestions, false, p).Forget();
        }),
        new TextButtonConfig(TextData.Get(359), () =>
        {
          var choosenQuestions = buttonsToQuestions
            .Where(b => b.Key.Active)
            .Select(b => b.Value)
            .ToList();
          Execute(choosenQuestions, true, p).Forget();
        }),
        p.OnPanelHide,
        null,
        new Dictionary<string, Action> { { "back", p.ReopenDialogs } }
      );

      foreach (var question in DisplayQuestions())
      {
        var button = p.Vc.InstantiateInContent(p.Vc.toggleTextButtonPrefab);
        buttonsToQuestions.Add(button, question);

        button.SetText(question.Details.OrElse(question.Id));
        // Turning a toggle on enables the footer; turning one off disables it only when no toggle
        // stays on.
        button.AssignActions(
          () => p.Vc.SetFooterButtonsInteractable(true),
          () =>
          {
            if (buttonsToQuestions.All(b => !b.Key.Active))
              p.Vc.SetFooterButtonsInteractable(false);
          });
      }
      // Starts disabled because no question is selected yet.
      p.Vc.SetFooterButtonsInteractable(false);
      p.Vc.ShowEnd(this);
    }

    private async UniTask Execute(List<CheckUpRef> questions, bool silent, UniversalPanelDialogBuilderPayload p)
    {
      if (questions.IsNullOrEmpty())
        return;

      var completed = new List<string>();
      foreach (var question in questions)
      {
        CompleteQuestionsIds.Add(question.Id);

        // The key list is copied because entries are removed inside the loop. With Q1 {Q1, Q2},
        // completing Q1 leaves {Q2}; completing Q2 then empties both sets and adds both ids to
        // completed.
        foreach (var id in new List<string>(_prerequisitesIds.Keys))
        {
          var prerequisites = _prerequisitesIds[id];
          if (prerequisites.Contains(question.Id))
            prerequisites.Remove(question.Id);

          if (prerequisites.Count != 0)
            continue;

          completed.Add(id);
          _prerequisitesIds.Remove(id);
        }
      }

      // Prerequisites are settled before the panel closes, but triggers fire only after the last
      // dialog finishes.
      p.Vc.ExternalClose();

      _modules.CommunicationView.LockUI();
      _modules.MessageHintController.SkipCurrentAction();
      _modules.PatientController.SetSkipDialogModeEnabled(silent);
      foreach (var q in questions)
      {
        // Only the first answer is played and recorded; First throws if a question has no answer.
        var firstChildAnswer = q.Children.First();
        _modules.DiseaseHistory.UpdateComplaint(TextData.Get(769), firstChildAnswer.Id, firstChildAnswer.Name);
        // Dialogs run one after another, each awaited before the next starts.
        await _modules.PatientController.StartDialogAsync
        (
          string.Empty,
          q.Details.OrElse(string.Empty),
          firstChildAnswer.Details.OrElse(string.Empty),
          true,
          _cts.Token
        );
      }

      foreach (var id in completed)
      {
        var triggerName = "SelectConversation" + id;
        if (!_allCheckTableActionActionTriggerIds.Contains(triggerName))
          continue;

        Debug.Log($">>>>>>>>>> TRIGGER: {triggerName}");
        _modules.ProgressTracker.TriggerProcessor.RegisterTriggerInvoke(triggerName, true, true, true);
      }

      _modules.DiseaseHistory.Rebuild().Forget();
      _modules.DiseaseHistory.ToggleVisibility(true);

      _modules.CommunicationView.UnlockUI();
      _modules.PatientController.SetSkipDialogModeEnabled(false);

      // Rebuilds the panel with any newly unlocked follow-ups, or reopens dialogs if none remain.
      Build(p);
    }

    /// <summary>
    /// Marks a question answered outside this panel: it records every answer, updates prerequisites
    /// and fires triggers as Execute does, without playing a dialog or rebuilding the panel.
    /// </summary>
    public void RegisterExternalAnswer(CheckUpRef question)
    {
      var completed = new List<string>();

      CompleteQuestionsIds.Add(question.Id);

      // Update complaint
      foreach (var answer in question.Children)
        _modules.DiseaseHistory.UpdateComplaint(TextData.Get(769), answer.Id, answer.Name);

      foreach (var id in new List<string>(_prerequisitesIds.Keys))
      {
        var prerequisites = _prerequisitesIds[id];

        if (prerequisites.Contains(question.Id))
          prerequisites.Remove(question.Id);

        if (prerequisites.Count != 0)
          continue;

        completed.Add(id);
        _prerequisitesIds.Remove(id);
      }

      foreach (var id in completed)
      {
        var triggerName = "SelectConversation" + id;
        if (!_allCheckTableActionActionTriggerIds.Contains(triggerName))
          continue;

        Debug.Log($">>>>>>>>>> TRIGGER: {triggerName}");
        _modules.ProgressTracker.TriggerProcessor.RegisterTriggerInvoke(triggerName, true, true, true);
      }
    }
  }
}
