/*
 * Builds the physical-exam part of an action's assessment report. AddAssessmentItems takes the
 * payload's physical-exam check-ups under rootCheckUpId. It grades each one with
 * CheckPhysicalPoint, except the one with the fixed runtime id, which goes through
 * AddRuntimeCheckUp and AddSelectedDistractors. Their overappointed counts are summed and reported
 * on the evaluation. Both grading paths build the display line and the expected-normal flag with
 * CheckPhysicalPointVitalsForSelectTrigger, and a completed check-table trigger overrides the
 * answer comparison. Abdomen palpation answers, keyed by check-up id, drive the runtime and
 * distractor groups.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Common;
using Core.Books.V2;
using Core.Diagnostic.Data;
using Core.Diagnostic.Data.CheckTable;
using Core.Diagnostic.Data.Report;

namespace Core.Diagnostic.Report
{
    public static class ReportModelBuilderPhysicalExam
    {
        /// <summary>
        /// The check-up with this id is routed to runtime and distractor handling instead of
        /// point-by-point grading.
        /// </summary>
        private const string RUNTIME_CHECKUP_PARENT_ID = "11497";

        public static void AddAssessmentItems(ActionEvaluation actionEvaluation,
            PreprocessPayload p, string rootCheckUpId)
        {
            // The unwrapped ParentId is compared as a string, and the payload order is kept for
            // the report.
            var allPhysicalCheckups = p.PhysicalExamCheckUps
                .Where(c => c.ParentId.Unwrap() == rootCheckUpId)
                .ToList();

            int overappointedCount = 0;

            foreach (var checkUp in allPhysicalCheckups)
            {
                //Checking if action case is runtimeCheckup callee
                if (checkUp.Id == RUNTIME_CHECKUP_PARENT_ID)
                {
                    overappointedCount += AddRuntimeCheckUp(actionEvaluation, p, checkUp);
                    // The whole sibling list is passed, so any palpation key that matches a
                    // sibling id is not treated as a distractor.
                    overappointedCount += AddSelectedDistractors(actionEvaluation, p, allPhysicalCheckups);
                    actionEvaluation.AddOverappointed(overappointedCount); //Reporting the overappointed count
                }
                else
                {
                    CheckPhysicalPoint(actionEvaluation, p, checkUp);
                }
            }

        }

        public static void CheckPhysicalPoint(ActionEvaluation actionEvaluation,
            PreprocessPayload p, CheckUpRef checkUp)
        {
            // A point without a recorded answer gets NoAnswer, which matches neither Norma nor
            // Pathology. The expected-normal flag starts true for a childless point or one whose
            // first child IsNorm, and the helper may change it.
            var userAnswer = p.PhysicalExamControllerAnswers.GetValueOrDefault(checkUp.Id, PhysicalPointAnswerType.NoAnswer);
            (string result, bool isNorma) = CheckPhysicalPointVitalsForSelectTrigger(p, checkUp,
                checkUp.Children.Count == 0 || checkUp.Children.First().IsNorm, userAnswer);
            result = VitalSignVariablesRemover.Remove(result, p.AgePeriods);

            // A completed trigger decides alone: true gives Correct and false gives Overappointed.
            // Otherwise the answer must match the expectation. For example, isNorma true with a
            // Pathology answer gives MissedEntry.
            AssessmentItemType itemType;
            if (p.CheckTableControllerCompletedTriggers.TryGetValue(checkUp.Id, out bool completedTriggerType))
                itemType = completedTriggerType ? AssessmentItemType.Correct : AssessmentItemType.Overappointed;
            else
                itemType = isNorma
                    ? userAnswer == PhysicalPointAnswerType.Norma
                        ? AssessmentItemType.Correct
                        : AssessmentItemType.MissedEntry
                    : userAnswer == PhysicalPointAnswerType.Pathology
                        ? AssessmentItemType.Correct
                        : AssessmentItemType.MissedEntry;

            //Add user choice
            if (itemType == AssessmentItemType.Overappointed &&
                p.PhysicalExamsUserSelectedAnswersByCheckUpId.TryGetValue(checkUp.Id, out var answer))
                result += $" ({TextData.Get(754)}: {answer})";

            // Only Overappointed items get the user's recorded answer appended, after the TextData
            // label.
            actionEvaluation.AddAssessmentElement(new AssessmentItem(result, itemType));
        }

        /// <summary>
        /// Returns the display line and whether the finding is normal. The passed isNorma is kept
        /// unless a vital reading is found.
        /// </summary>
        private static (string result, bool isNorma) CheckPhysicalPointVitalsForSelectTrigger(PreprocessPayload p,
            CheckUpRef checkUp, bool isNorma, PhysicalPointAnswerType ans)
        {
            // Details fall back to an empty string, so the tag checks below work when no details
            // exist.
            string result = checkUp.Name + ": ";
            var checkUpDetails = checkUp.Details.OrElse(string.Empty);

            // The pulse tag is checked first, so details containing both tags use the pulse id.
            string vitalId = null;
            if (checkUpDetails.Contains("<pulse translate=\"no\">")) vitalId = "7774";
            else if (checkUpDetails.Contains("<breath translate=\"no\">")) vitalId = "7772";

            if (vitalId == null)
            {
                // Without a vital tag the passed isNorma stands: a point without children shows its
                // details and one with children the name of its first child.
                result += !checkUp.Children.Any()
                    ? checkUpDetails
                    : checkUp.Children[0].Name;

                return (result, isNorma);
            }

            // If the fixed parent is missing or lacks the vital child, the line stays as the name
            // plus ": " and isNorma keeps its passed value.
            if (p.RuntimeData.CheckUpsById.TryGetValue("7765", out var vitalsCheckUp) &&
                vitalsCheckUp.Children.TryGetFirst(x => x.Id == vitalId, out var vitalCheckUp))
            {
                // The normal flag is recomputed here: no children means normal. For example, a
                // point with one child is abnormal and shows that child's name.
                isNorma = checkUp.Children.Count == 0;
                var str = " " + vitalCheckUp.Name + " (" +
                          vitalCheckUp.Children[0].Name + ")";
                if (!isNorma)
                {
                    // The abnormal line is the first child's name, then the vital's name with its
                    // first child's name in parentheses.
                    result = result + " " + checkUp.Children[0].Name +
                             str;
                }
                else
                {
                    // In the normal case the tag in the details is replaced by the vital text.
                    // Both replacements run, and only a tag that is present changes.
                    checkUpDetails = checkUpDetails.Replace(
                        "<pulse translate=\"no\">",
                        str);
                    checkUpDetails = checkUpDetails.Replace(
                        "<breath translate=\"no\">",
                        str);
                    result += checkUpDetails;
                }

                // A vital whose first child is not normal forces the point to abnormal, even when
                // the point has no children.
                if (!vitalCheckUp.Children[0].IsNorm)
                {
                    isNorma = false;
                }
            }

            return (result, isNorma);
        }

        private static int AddRuntimeCheckUp(ActionEvaluation actionEvaluation, PreprocessPayload p, CheckUpRef checkUp)
        {
            //If the check-up has contact points
            if (checkUp.ContactPointNames.Any())
            {
                // A check-up with contact points is graded as a single point, and it returns 0, so
                // it adds nothing to the caller's overappointed count.
                var ans = p.PhysicalExamControllerAnswers.GetValueOrDefault(checkUp.Id, PhysicalPointAnswerType.NoAnswer);
                var (result, isNorma) = CheckPhysicalPointVitalsForSelectTrigger(p, checkUp,
                    !checkUp.Children.Any() || checkUp.Children.First().IsNorm, ans);
                result = VitalSignVariablesRemover.Remove(result, p.AgePeriods);
                // NoAnswer stays MissedEntry even when a completed trigger exists. When there is
                // an answer, a mismatch gives Overappointed rather than MissedEntry.
                AssessmentItemType itemType = AssessmentItemType.MissedEntry;
                if (ans != PhysicalPointAnswerType.NoAnswer)
                {
                    if (p.CheckTableControllerCompletedTriggers.TryGetValue(checkUp.Id, out bool completedTriggerType))
                        itemType = completedTriggerType ? AssessmentItemType.Correct : AssessmentItemType.Overappointed;
                    else
                        itemType = isNorma
                            ? ans == PhysicalPointAnswerType.Norma
                                ? AssessmentItemType.Correct
                                : AssessmentItemType.Overappointed
                            : ans == PhysicalPointAnswerType.Pathology
                                ? AssessmentItemType.Correct
                                : AssessmentItemType.Overappointed;
                }

                // The appended answer is read from the visual-exam map here.
                if (itemType == AssessmentItemType.Overappointed &&
                    p.VisualExamUserSelectedAnswersByCheckUpId.TryGetValue(checkUp.Id, out var answer))
                    result += $" ({TextData.Get(754)}: {answer})";

                actionEvaluation.AddAssessmentElement(new AssessmentItem(result, itemType));
                return 0;
            }

            // A missing palpation key yields an empty list, so every row below is graded
            // MissedEntry.
            var runtimeGroup = new AssessmentGroup(checkUp.Name + ":");
            var selectedChecks = p.AbdomenPalpationControllerPassedAnswers.GetValueOrDefault(checkUp.Id, new List<string>());

            //special check
            if (checkUp.Children.Count == 0)
            {
                // For a childless check-up, no selection gives MissedEntry and a selection of
                // exactly its own id gives Correct. Anything else is Overappointed, for example
                // [X] or [own id, X].
                var type = AssessmentItemType.Overappointed;
                if (selectedChecks.Count == 0)
                    type = AssessmentItemType.MissedEntry;
                else if (selectedChecks.Count == 1 && selectedChecks.First() == checkUp.Id)
                    type = AssessmentItemType.Correct;
                runtimeGroup.AddAssessmentItem(
                    new AssessmentItem(checkUp.Details.OrElse(string.Empty), type));
            }
            else
            {
                // Each expected child is listed and is Correct only if its id was selected.
                foreach (var variant in checkUp.Children)
                {
                    bool childSelected = selectedChecks.Contains(variant.Id);
                    runtimeGroup.AddAssessmentItem(new AssessmentItem(variant.Name,
                        childSelected ? AssessmentItemType.Correct : AssessmentItemType.MissedEntry));
                }
            }

            // Selected ids outside the expected children are looked up among the catalogue entry's
            // children. Only ids found there are listed and counted, and unknown ids are dropped.
            var selectedDistractors = selectedChecks.Where(id =>
                checkUp.Children.All(c => c.Id != id)).ToList();

            var children = p.AllCheckUpsById[checkUp.Id].Children;
            int overappointedCount = 0;
            foreach (var selected in selectedDistractors)
            {
                if (children.TryGetFirst(x => x.Id == selected, out var selectedCheckUp))
                {
                    runtimeGroup.AddAssessmentItem(new AssessmentItem(selectedCheckUp.Name, AssessmentItemType.Overappointed));
                    overappointedCount++;
                }
            }

            // The group is added only when it has rows. It carries its own overappointed count,
            // and the same count is returned to the caller.
            if (runtimeGroup.HasEntries)
            {
                actionEvaluation.AddAssessmentElement(runtimeGroup);
                runtimeGroup.AddOverappointed(overappointedCount);
            }

            return overappointedCount;
        }

        private static int AddSelectedDistractors(ActionEvaluation actionEvaluation, PreprocessPayload p,
            List<CheckUpRef> runtimeGroupChildren)
        {
            // Each palpation key that is not a sibling id is a distractor check-up. It gets a
            // group of its selected children, all graded Overappointed.
            int overappointedCount = 0;
            var distractors = p.AbdomenPalpationControllerPassedAnswers.Keys
                .Where(k => runtimeGroupChildren.All(c => c.Id != k))
                .ToList();

            foreach (var distractorId in distractors)
            {
                // Every distractor key is expected to be present in AllCheckUpsById.
                var distractor = p.AllCheckUpsById[distractorId];
                var runtimeGroup = new AssessmentGroup($"{distractor.Name}:");

                var passedAnswersIds = p.AbdomenPalpationControllerPassedAnswers[distractorId];
                // Only answer ids that are children of the distractor count. For example, answers
                // [a, b, z] with children a and b give 2.
                var selectedChecks = distractor.Children.Where(x => passedAnswersIds.Contains(x.Id)).ToList();
                foreach (var variant in selectedChecks)
                {
                    runtimeGroup.AddAssessmentItem(new AssessmentItem(variant.Name, AssessmentItemType.Overappointed));
                }
                int selectedChecksCount = selectedChecks.Count;
                // A distractor with no matching children is skipped and adds nothing.
                if (selectedChecksCount == 0)
                    continue;
                overappointedCount += selectedChecksCount;

                if (runtimeGroup.HasEntries)
                {
                    actionEvaluation.AddAssessmentElement(runtimeGroup);
                    runtimeGroup.AddOverappointed(selectedChecksCount);
                }
            }
            // The total is the sum of the selected-child counts across all distractors.
            return overappointedCount;
        }
    }
}
