/*
 * Turns the check table into report sections. Actions are walked in table order: each top-level
 * action opens a section, and each graded action that the progress tracker recorded gets an
 * evaluation in the current section. An evaluation is filled either through its action triggers,
 * which dispatch to the complaint, anamnesis or conversation builders or are scored directly, or
 * with a single item for the action itself. Empty sections are pruned, and section scores are set
 * only after every action has been processed.
 */
using Core.Common;
using Core.Diagnostic.Data.CheckTable;
using Core.Diagnostic.Data.Report;
using System.Collections.Generic;
using System.Linq;

namespace Core.Communication.Report
{
    public static class ReportModelBuilder
    {
        /// <summary>
        /// A level 0 action opens a new section and is not evaluated itself. A deeper action with no
        /// grade, or a grade of 0, is skipped. An action is evaluated only if a tracked action with a
        /// matching ID exists.
        /// </summary>
        public static List<ReportSection> GenerateReportModelSections(CommunicationModules modules)
        {
            var result = new List<ReportSection>();

            // Table order decides membership: each non-section action goes into the section opened
            // most recently.
            foreach (var action in modules.Data.CheckTableTracker.CheckTable.Actions)
            {
                if (action.Level == 0)
                {
                    // Pruning before opening a new section drops a previous section that received
                    // no evaluations.
                    RemoveLastEmptySection();

                    // The index is the 1-based count after pruning, so indices stay consecutive.
                    // If section A is empty when B opens, A is removed and B gets index 1.
                    result.Add(new(action.Name, result.Count + 1));
                    continue;
                }
                else if (action.Grade.OrElse(0) == 0)
                {
                    continue;
                }

                // An action the tracker never recorded is skipped entirely and adds no Missed
                // item.
                if (modules.ProgressTracker.AllTrackedActions.TryGetFirst(
                    ta => ta.ID == action.RuntimeId, out var trackedAction))
                {
                    // Relies on a level 0 action appearing earlier in the table, since Last throws
                    // on an empty list.
                    var reportSection = result.Last();
                    // The element index starts one past the section's last used element index, so
                    // numbering continues across evaluations within a section.
                    var actionEvaluation = reportSection.AddActionEvaluation(new(
                        action, trackedAction, reportSection.Index, reportSection.LastActionEvaluationAssessmentElementIndex + 1));

                    bool hasActionTriggers = action.ActionTriggers.IsSome(out var actionTriggerIds);

                    if (hasActionTriggers)
                    {
                        // Сразу обрабатываем конкретные действия из Сводки (простые заполнения в анамнез-опросе, focused в диалоге)
                        foreach (var actionTriggerId in actionTriggerIds)
                        {
                            AddAssessmentItemsForActionTriggerId(actionEvaluation, actionTriggerId, action, trackedAction, modules);
                        }
                    }
                    else
                    {
                        // Обрабатываем одиночное действие, когда нет конкретных ActionTriggerIds
                        string buttonName = action.ButtonName.IsSome(out var actionButtonName) ? actionButtonName : action.Name;

                        // Only the tracked action's first trigger decides the result. It counts as
                        // Done when that trigger is correct, and as Missed when it is wrong or
                        // when there is no trigger.
                        var actionItemType = trackedAction.Triggers.TryGetFirst(out var trigger) && trigger.IsCorrect
                            ? AssessmentItemType.Done : AssessmentItemType.Missed;
                        
                        actionEvaluation.AddAssessmentElement(new AssessmentItem(buttonName, actionItemType));
                    }

                    // Indexing runs once all elements of the evaluation have been added.
                    actionEvaluation.IndexElements();
                }
            }

            // A final prune removes a trailing section that received no evaluations.
            RemoveLastEmptySection();

            // Scores are set after pruning, so only surviving sections are scored.
            result.ForEach(ReportModelScoreHelper.SetReportSectionScore);

            return result;

            void RemoveLastEmptySection()
            {
                if (result.Count == 0) return;

                if (result.Last().Empty)
                {
                    result.RemoveAt(result.Count - 1);
                }
            }
        }

        private static void AddAssessmentItemsForActionTriggerId(ActionEvaluation actionEvaluation,
            string actionTriggerId, Books.V2.Source.CheckTableAction action, TrackedCheckTableAction trackedAction, CommunicationModules modules)
        {
            // The whole ID, prefix included, is passed on; the conversation builder strips the
            // prefix itself.
            if (actionTriggerId.StartsWith("SelectConversation"))
            {
                var conversationDialog = modules.DialogConversation;

                ReportModelBuilderConversation.AddAssessmentItems(
                    actionTriggerId, actionEvaluation, conversationDialog,
                    modules.Data.ScenarioRuntimeData.CheckUpsById);
            }
            else
            {
                switch (actionTriggerId)
                {
                    case "SelectComplaint":
                        ReportModelBuilderComplaint.AddAssessmentItems(actionEvaluation, modules.DialogComplaints);
                        return;
                    case "SelectAnamDisease":
                        ReportModelBuilderAnamnesis.AddAssessmentItems(actionEvaluation, modules.DialogDiseaseAnamnesis);
                        return;
                    case "SelectAnamLife":
                        ReportModelBuilderAnamnesis.AddAssessmentItems(actionEvaluation, modules.DialogLifeAnamnesis);
                        return;
                    case "continue":
                    case "skip":
                        // Пропускаем, чтобы не добавился единичный AssessmentItem с неверным названием
                        return;
                }

                // The trigger is matched by ID, and the item is Done only if that trigger exists
                // and is correct.
                var actionItemType = trackedAction.Triggers.TryGetFirst(t => t.ID == actionTriggerId, out var trigger) && trigger.IsCorrect
                    ? AssessmentItemType.Done : AssessmentItemType.Missed;

                // The item is named after the action, not the trigger, so several triggers of one
                // action produce items with the same name.
                actionEvaluation.AddAssessmentElement(new AssessmentItem(action.Name, actionItemType));
            }
        }
    }
}
