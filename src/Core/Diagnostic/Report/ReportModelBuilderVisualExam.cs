/*
 * Builds the visual-exam section of a diagnostic report. AddAssessmentItems takes the physical
 * exam check-ups under one fixed parent id and judges each through AddRuntimeCheckUp. It then
 * reports passed answers belonging to any other check-up as distractors through
 * AddSelectedDistractors. Check-ups with contact points are scored as a single norm or pathology
 * answer, with CheckPhysicalPointVitalsForSelectTrigger building their text; the rest become
 * groups of child findings. Over-appointed counts from the groups are summed and added to the
 * evaluation once at the end, while each group also records its own count.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.Data;
using Core.Diagnostic.Data.Report;

namespace Core.Diagnostic.Report
{
    public static class ReportModelBuilderVisualExam
    {
        public static void AddAssessmentItems(ActionEvaluation actionEvaluation, PreprocessPayload p)
        {
            var overAppointedCount = 0;
            var alerterCheckups = p.PhysicalExamCheckUps.Where(c => c.ParentId.Unwrap() == "5831").ToList();
            foreach (var physicalCheckup in alerterCheckups)
            {
                overAppointedCount += AddRuntimeCheckUp(actionEvaluation, p, physicalCheckup);
            }

            // The same filtered list is passed so that check-ups already judged above are excluded
            // from the distractor pass.
            overAppointedCount += AddSelectedDistractors(actionEvaluation, p, alerterCheckups);
            
            actionEvaluation.AddOverappointed(overAppointedCount);
        }
        
        /// <summary>
        /// Returns how many over-appointed entries this check-up adds to the caller's running
        /// total.
        /// </summary>
        public static int AddRuntimeCheckUp(ActionEvaluation actionEvaluation, PreprocessPayload p, CheckUpRef checkUp)
        {
            // Contact-point check-ups produce one bare item rather than a group and return 0, so
            // an OverAppointed result here never adds to the total.
            if (checkUp.ContactPointNames.Any())
            {
                var selectedAnswer = p.PhysicalExamControllerAnswers.GetValueOrDefault(checkUp.Id, PhysicalPointAnswerType.NoAnswer);
                // The expected answer starts as normal when there are no children or the first
                // child is a norm finding. The helper may override this when a pulse or breath
                // marker is present.
                var vitalsCheckResult = CheckPhysicalPointVitalsForSelectTrigger(p, checkUp,
                    checkUp.Children.Count == 0 || checkUp.Children.First().IsNorm, selectedAnswer);
                var itemName = vitalsCheckResult.Item1;
                var isNorma = vitalsCheckResult.Item2;
                itemName = VitalSignVariablesRemover.Remove(itemName, p.AgePeriods);

                var assessmentItemType = AssessmentItemType.Missed;
                // With no answer the item stays Missed. A recorded completed-trigger result takes
                // precedence; otherwise the answer is Correct only when it matches the expected
                // Norma or Pathology. For example, an expected normal finding answered with
                // Pathology gives OverAppointed.
                if (selectedAnswer != PhysicalPointAnswerType.NoAnswer)
                {
                    if (p.CheckTableControllerCompletedTriggers.TryGetValue(checkUp.Id, out var checkUpAssessmentType))
                    {
                        assessmentItemType = checkUpAssessmentType
                            ? AssessmentItemType.Correct
                            : AssessmentItemType.OverAppointed;
                    }
                    else if (isNorma)
                    {
                        assessmentItemType = selectedAnswer == PhysicalPointAnswerType.Norma
                            ? AssessmentItemType.Correct
                            : AssessmentItemType.OverAppointed;
                    }
                    else
                    {
                        assessmentItemType = selectedAnswer == PhysicalPointAnswerType.Pathology
                            ? AssessmentItemType.Correct
                            : AssessmentItemType.OverAppointed;
                    }
                }

                // Wrong answers also show what the user selected, when that was recorded.
                if (assessmentItemType == AssessmentItemType.OverAppointed
                    && p.VisualExamUserSelectedAnswersByCheckUpId.TryGetValue(checkUp.Id, out var userSelectedAnswerName))
                {
                    itemName = $"{itemName} ({TextData.Get(754)}: {userSelectedAnswerName})";
                }

                actionEvaluation.AddAssessmentElement(new AssessmentItem(itemName, assessmentItemType));
                return 0;
            }

            var runtimeGroup = new AssessmentGroup($"{checkUp.Name}:");
            // Other check-ups are judged by their list of passed answer ids, which is empty when
            // nothing was passed.
            var passedAnswers = p.VisualExamControllerPassedAnswers.GetValueOrDefault(checkUp.Id, new List<string>());
            // Without children the check-up itself is the answer. None passed gives Missed,
            // exactly its own id gives Correct, and anything else, such as its own id plus
            // another, gives OverAppointed.
            if (checkUp.Children.Count == 0)
            {
                var type = AssessmentItemType.OverAppointed;
                if (passedAnswers.Count == 0)
                {
                    type = AssessmentItemType.Missed;
                }
                else if (passedAnswers.Count == 1 && passedAnswers.First() == checkUp.Id)
                {
                    type = AssessmentItemType.Correct;
                }

                runtimeGroup.AddAssessmentItem(new AssessmentItem(checkUp.Details.OrElse(string.Empty), type));
            }
            else
            {
                // Each child is Correct if passed and Missed otherwise; extra passed ids are
                // handled below.
                foreach (var child in checkUp.Children)
                {
                    var isCorrectPassed = passedAnswers.Contains(child.Id);
                    runtimeGroup.AddAssessmentItem(new AssessmentItem(child.Name,
                        isCorrectPassed ? AssessmentItemType.Correct : AssessmentItemType.Missed));
                }
            }

            //passed not runtime distractor
            var selectedDistractorIds = passedAnswers.Where(id => checkUp.Children.All(c => c.Id != id)).ToList();
            // Passed ids that are not runtime children are looked up among the full catalog
            // children of this check-up. Only those found are shown and counted; the rest are
            // dropped. With no runtime children, every passed id, including the check-up's own id,
            // is tested here.
            var checkUpGroupChildren = p.AllCheckUpsById[checkUp.Id].Children;
            var overAppointedCount = 0;
            foreach (var selected in selectedDistractorIds)
            {
                if (checkUpGroupChildren.TryGetFirst(x => x.Id == selected, out var selectedCheckUp))
                {
                    runtimeGroup.AddAssessmentItem(new AssessmentItem(selectedCheckUp.Name, AssessmentItemType.OverAppointed));
                    overAppointedCount++;
                }
            }

            if (runtimeGroup.HasEntries)
            {
                actionEvaluation.AddAssessmentElement(runtimeGroup);
                // The group keeps its own count as well as the total returned to the caller.
                runtimeGroup.AddOverappointed(overAppointedCount);
            }

            return overAppointedCount;
        }

        /// <summary>
        /// Reports each check-up that has passed answers but is not in the runtime list, taking its
        /// name and children from the full catalog entry.
        /// </summary>
        private static int AddSelectedDistractors(ActionEvaluation actionEvaluation, PreprocessPayload p,
            List<CheckUpRef> runtimeGroupChildren)
        {
            var overAppointedCount = 0;
            var checkUpIdsPassedDistractors = p.VisualExamControllerPassedAnswers.Keys.Where(
                k => runtimeGroupChildren.All(c => c.Id != k)).ToList();
            foreach (var checkupId in checkUpIdsPassedDistractors)
            {
                //not runtime
                var parentCheckUp = p.AllCheckUpsById[checkupId];
                var distractorGroup = new AssessmentGroup($"{parentCheckUp.Name}:");
                var passedAnswersIds = p.VisualExamControllerPassedAnswers[checkupId];
                
                //not runtime distractors
                var passedDistractors = parentCheckUp.Children.Where(x => passedAnswersIds.Contains(x.Id)).ToList();
                foreach (var distractorItem in passedDistractors)
                {
                    distractorGroup.AddAssessmentItem(new AssessmentItem(distractorItem.Name, AssessmentItemType.OverAppointed));
                }

                // A check-up whose passed ids match none of its catalog children adds no group and
                // nothing to the count.
                var distractorsCount = passedDistractors.Count;
                if (distractorsCount == 0) continue;
                
                overAppointedCount += distractorsCount;
                if (!distractorGroup.HasEntries) continue;
                
                actionEvaluation.AddAssessmentElement(distractorGroup);
                distractorGroup.AddOverappointed(distractorsCount);
            }
            
            return overAppointedCount;
        }

        /// <summary>
        /// Returns the display text and whether the expected answer is normal. With no answer, the
        /// text uses the first child or the details; otherwise, when a vital reading is found,
        /// "isNorma" is recomputed from whether children exist.
        /// </summary>
        private static (string, bool) CheckPhysicalPointVitalsForSelectTrigger(PreprocessPayload p, CheckUpRef checkUp,
            bool isNorma, PhysicalPointAnswerType ans)
        {
            // The details text serves both as the fallback display text and as the place searched
            // for vital markers.
            var checkupName = checkUp.Details.OrElse(string.Empty);
            var itemName = checkUp.Name + ": ";

            if (ans == PhysicalPointAnswerType.NoAnswer)
            {
                itemName += checkUp.Children.Any() ? checkUp.Children.First().Name : checkupName;
                return (itemName, isNorma);
            }

            // The details markup selects which vital to show. Without a marker, the text is built
            // from the first child or the details, and isNorma is kept.
            string vitalId = checkupName.Contains("<pulse translate=\"no\">")
                ? "7774"
                : checkupName.Contains("<breath translate=\"no\">")
                    ? "7772"
                    : null;

            if (vitalId == null)
            {
                itemName += checkUp.Children.Count == 0 ? checkupName : checkUp.Children[0].Name;
                return (itemName, isNorma);
            }

            // If the vital group or its child is missing from the runtime data, only the check-up
            // name and separator are returned, with isNorma unchanged.
            if (p.RuntimeData.CheckUpsById.TryGetValue("7765", out var pulseBreathGroup)
                && pulseBreathGroup.Children.TryGetFirst(x => x.Id == vitalId, out var selectedCheckUp))
            {
                var vitalText = "\n" + selectedCheckUp.Name + " " + selectedCheckUp.Children[0].Name;

                // An abnormal first finding on the vital then forces the flag to false. Example:
                // one child with a normal vital gives false, and no children with an abnormal
                // vital also gives false.
                isNorma = checkUp.Children.Count == 0;
                if (!isNorma)
                {
                    itemName = itemName + " " + checkUp.Children[0].Name;
                }

                itemName += vitalText;

                if (!selectedCheckUp.Children[0].IsNorm)
                {
                    isNorma = false;
                }
            }

            return (itemName, isNorma);
        }
    }
}
