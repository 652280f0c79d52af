/*
 * Builds the numbered report sections from the payload's check-table actions, in their order. A
 * level-0 action opens a new section, and every later graded action with a matching tracked action
 * adds an ActionEvaluation to the section opened most recently. That evaluation is filled in one
 * of three ways: by per-trigger builders chosen by action-trigger id, by a checkup-id lookup, or
 * as a single completed/mistaken item. Empty sections are dropped when the next section starts and
 * once more at the end. After that, ReportModelScoreHelper scores each section that is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.Data.Report;
using Core.Livepalp;

namespace Core.Diagnostic.Report
{
    public static class ReportModelBuilder
    {
        public const string LabAttribute = "lab";
        public const string DiseaseDiagnoseAttribute = "diagnose_disease";

        public static List<ReportSection> GenerateReportModelSections(PreprocessPayload pp)
        {
            var result = new List<ReportSection>();

            // Only the newest section can still be empty, so only that one is checked. Dropping it
            // before the next section is added keeps section numbers 1-based and without gaps.
            // Example: if sections A and B both open and A has no evaluations, A is removed and B
            // becomes section 1.
            void RemoveLastSectionIfEmpty()
            {
                if (result.Count == 0)
                {
                    return;
                }

                if (result.Last().Empty)
                {
                    result.RemoveAt(result.Count - 1);
                }
            }

            foreach (var action in pp.CheckTableActions)
            {
                if (action.Level == 0)
                {
                    RemoveLastSectionIfEmpty();

                    // The index is computed after the removal above, so it counts only the
                    // sections that were kept.
                    result.Add(new ReportSection(action.Name, result.Count + 1));

                    continue;
                }

                // A missing grade counts as 0, so ungraded actions and actions graded zero or
                // below are left out of the report.
                if (action.Grade.OrElse(0) <= 0)
                {
                    continue;
                }

                var trackedActionOpt = pp.TrackedCheckTableActions.TryGetFirst(ta => ta.ID == action.RuntimeId);

                // An action that was never tracked at runtime gets no evaluation.
                if (!trackedActionOpt.IsSome(out var tracked))
                {
                    continue;
                }

                var section = result.Last();
                // Each evaluation attaches to the section opened most recently. It continues that
                // section's element numbering from the index after its last element.
                var actionEvaluation = section.AddActionEvaluation(
                    new ActionEvaluation(
                        action,
                        tracked,
                        section.Index,
                        section.LastActionEvaluationAssessmentElementIndex + 1
                    )
                );

                if (action.HasAnyTriggers)
                {
                    // Action triggers take precedence, and checkup-id triggers are used only when
                    // there are no action triggers. If both are absent, the evaluation stays
                    // without items.
                    if (action.ActionTriggers.IsSome(out var actionTriggers))
                    {
                        foreach (var actionTrigger in actionTriggers)
                        {
                            AddAssessmentItemsForActionTriggerId(actionEvaluation, actionTrigger,
                                pp, action, tracked);
                        }
                    }
                    else if (action.CheckupIdTriggers.IsSome(out var checkupIdTriggers))
                    {
                        foreach (var checkUpTrigger in checkupIdTriggers)
                        {
                            AddAssessmentItemsForCheckUpTriggerId(actionEvaluation, checkUpTrigger,
                                pp, tracked);
                        }
                    }
                }
                else
                {
                    // The button name, when present, replaces the action name.
                    var name = action.ButtonName.IsSome(out var buttonName) ? buttonName : action.Name;

                    // Only the first tracked trigger decides the result. With no tracked triggers,
                    // the item is Mistaken.
                    var itemType = tracked.Triggers.TryGetFirst(out var trigger) && trigger.IsCorrect
                        ? AssessmentItemType.Completed
                        : AssessmentItemType.Mistaken;

                    actionEvaluation.AddAssessmentElement(new AssessmentItem(name, itemType));
                }

                // Indexing runs only after all items for this action have been added.
                actionEvaluation.IndexElements();
            }

            // A trailing empty section would not be caught by the check at the start of the loop,
            // so it is removed here.
            RemoveLastSectionIfEmpty();

            // Scoring runs after the removals, so dropped sections are never scored.
            result.ForEach(section => ReportModelScoreHelper.SetReportSectionScore(section, pp));

            return result;
        }

        private static void AddAssessmentItemsForCheckUpTriggerId(
            ActionEvaluation actionEvaluation,
            int checkUpId,
            PreprocessPayload pp,
            Data.CheckTable.TrackedCheckTableAction trackedAction
        )
        {
            // Only the children of these roots, plus one further level, are searched. Roots
            // missing from the runtime data are skipped.
            var roots = new List<string>
            {
                "6067", // percussion
                "5787", // palpation
                "5849", // auscultation
                "5831", // visual exam
                "2815",
                "3420",
                "7765"
            };

            var checkUps = roots
                .Where(id => pp.RuntimeData.CheckUpsById.ContainsKey(id))
                .SelectMany(id => pp.RuntimeData.CheckUpsById[id].Children)
                .ToList();

            // A direct child match wins over a match one level deeper. If there is no match at
            // either level, nothing is added.
            var checkUp = checkUps.FirstOrDefault(c => c.IdInt == checkUpId) ??
                          checkUps.SelectMany(c => c.Children).FirstOrDefault(c => c.IdInt == checkUpId);

            if (checkUp == null)
            {
                return;
            }

            // Visual-exam checkups add a runtime item, and the id of that item is then recorded
            // through AddOverappointed.
            if (checkUp.RootId == "5831")
            {
                var itemId = ReportModelBuilderVisualExam.AddRuntimeCheckUp(actionEvaluation, pp, checkUp);

                actionEvaluation.AddOverappointed(itemId);

                return;
            }

            // These three roots are judged as physical exam points and add nothing more here.
            switch (checkUp.RootId)
            {
                case "5849":
                case "6067":
                case "5787":
                    ReportModelBuilderPhysicalExam.CheckPhysicalPoint(actionEvaluation, pp, checkUp);
                    return;
            }

            // For the remaining roots, the tracked action must hold a trigger with this checkup's
            // id, or First throws. Only root "7765" adds an item after this lookup.
            var trigger = trackedAction.Triggers.First(t => t.ID == checkUp.Id);

            if (checkUp.RootId == "7765")
            {
                // The first child is used as the measured point. Its unit data, when present, is
                // shown in parentheses in place of its name.
                var point = checkUp.Children.First();

                var pointMeasure = point.UnitData.IsSome(out var data) ? data.ToString() : point.Name;

                var reportItemName = $"{trigger.GetReportActionName(pp.AgePeriods)} ({pointMeasure})";

                // The item is Completed only when the point's id is among the passed vital
                // answers.
                actionEvaluation.AddAssessmentElement(new AssessmentItem(
                    reportItemName,
                    pp.PhysicalExamPassedVitalAnswers.ContainsKey(point.Id)
                        ? AssessmentItemType.Completed
                        : AssessmentItemType.Mistaken));
            }
        }

        private static void AddAssessmentItemsForActionTriggerId(
            ActionEvaluation actionEvaluation,
            string actionTriggerId,
            PreprocessPayload pp,
            CheckTableAction action,
            Data.CheckTable.TrackedCheckTableAction trackedAction)
        {
            switch (actionTriggerId)
            {
                case "SelectComplaint":
                    ReportModelBuilderComplaint.AddAssessmentItems(actionEvaluation, pp);
                    break;

                case "SelectAnamDisease":
                    ReportModelBuilderAnamnesis.AddAssessmentItems(actionEvaluation, pp, "946");
                    break;

                case "SelectAnamLife":
                    ReportModelBuilderAnamnesis.AddAssessmentItems(actionEvaluation, pp, "945");
                    break;

                case "SelectVisualExam":
                    ReportModelBuilderVisualExam.AddAssessmentItems(actionEvaluation, pp);
                    break;

                case "SelectAuscultation":
                    ReportModelBuilderPhysicalExam.AddAssessmentItems(actionEvaluation, pp, "5849");
                    break;

                case "SelectPercussion":
                    ReportModelBuilderPhysicalExam.AddAssessmentItems(actionEvaluation, pp, "6067");
                    break;

                case "SelectPalpation":
                    ReportModelBuilderPhysicalExam.AddAssessmentItems(actionEvaluation, pp, "5787");

                    // The live palpation summary is added only when some palpation was recorded.
                    // The "_" in the title becomes the palpated percentage, so Palpated = 80 gives
                    // "80%". The lines after the title give the excessive, normal and insufficient
                    // percentages.
                    if (pp.LivePalpStats.Palpated != 0)
                    {
                        var stats = pp.LivePalpStats;
                        var title = TextData.Get(780).Replace("_", stats.Palpated + "%");
                        var text = title + "\n" +
                                   $"{stats.Excessive}% — {TextData.Get(781)}\n" +
                                   $"{stats.Normal}% — {TextData.Get(782)}\n" +
                                   $"{stats.Insufficient}% — {TextData.Get(783)}";

                        actionEvaluation.AddAssessmentElement(new LivePalpAssessmentItem(text));
                    }

                    break;
                case "SelectDiagnosis":
                    ReportModelBuilderDiagnosis.AddAssessmentItems(actionEvaluation, pp, trackedAction);
                    break;
                case "SelectLab":
                    ReportModelBuilderLabResearch.AddAssessmentItems(actionEvaluation, pp, trackedAction);
                    break;
                case "SelectInstrumental":
                    ReportModelBuilderInstrumentalResearch.AddAssessmentItems(actionEvaluation, pp, trackedAction);
                    break;
                case "SelectTreatment":
                    ReportModelBuilderTreatment.AddAssessmentItems(actionEvaluation, pp);
                    break;

                case "continue":
                // These trigger ids add no items.
                case "skip":
                    break;

                default:
                    var actionName = action.Name;

                    // Each vital id found in the action name appends that vital's value. Example:
                    // a name containing id "X" with value "120" becomes "Name (120)". Several
                    // matches append in the order VitalInfos yields them.
                    foreach (var (vitalInfoId, vitalInfoValue) in pp.VitalInfos)
                    {
                        if (actionName.Contains(vitalInfoId))
                        {
                            actionName += " (" + vitalInfoValue + ")";
                        }
                    }

                    var triggerTypeOpt = trackedAction.Triggers.TryGetFirst(t => t.ID == actionTriggerId, out var trigger);
                    // The item is Completed only when a tracked trigger with this exact id exists
                    // and is correct.
                    var typePassed = triggerTypeOpt && trigger.IsCorrect ? AssessmentItemType.Completed : AssessmentItemType.Mistaken;
                    actionEvaluation.AddAssessmentElement(new AssessmentItem(actionName, typePassed));
                    //General actions. Anamnes measuring and etc.
                    break;
            }
        }
    }
}
