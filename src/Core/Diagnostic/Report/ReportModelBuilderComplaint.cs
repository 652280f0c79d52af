/*
 * Builds complaint items from checkup "2732", looking at each checkup two levels below that root.
 * A checkup without nested answers becomes a single item, completed when its id was among the
 * passed complaint answers. Otherwise it becomes a group headed "Name:" that holds every nested
 * answer found by walking alternating question and answer levels. Missing root data adds nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Core.Diagnostic.Data.Report;

namespace Core.Diagnostic.Report
{
    public static class ReportModelBuilderComplaint
    {
        public static void AddAssessmentItems(ActionEvaluation actionEvaluation, PreprocessPayload pp)
        {
            if (!pp.RuntimeData.CheckUpsById.TryGetValue("2732", out var rootCheckUp))
            {
                return;
            }

            var passedAnswers = pp.ComplaintSelectorControllerPassedAnswers;

            foreach (var firstLevelCheckUpRef in rootCheckUp.Children)
            {
                foreach (var parentCheckUp in firstLevelCheckUpRef.Children)
                {
                    // Although named stack, this is a queue, so nested answers are added to the
                    // group breadth-first, level by level.
                    var stack = new Queue<Books.V2.CheckUpRef>();

                    parentCheckUp.Children.SelectMany(question => question.Children).ForEach(stack.Enqueue);

                    if (stack.Count == 0)
                    {
                        actionEvaluation.AddAssessmentElement(
                            new AssessmentItem(
                                parentCheckUp.Name,
                                passedAnswers.Contains(parentCheckUp.Id)
                                    ? AssessmentItemType.Completed
                                    : AssessmentItemType.Mistaken
                            )
                        );

                        continue;
                    }

                    var assessmentGroup = new AssessmentGroup(parentCheckUp.Name + ":");

                    actionEvaluation.AddAssessmentElement(assessmentGroup);

                    // All nested answers go into the same flat group, however deep they are.
                    while (stack.Any())
                    {
                        var checkUp = stack.Dequeue();

                        assessmentGroup.AddAssessmentItem(
                            new AssessmentItem(
                                checkUp.Name,
                                passedAnswers.Contains(checkUp.Id)
                                    ? AssessmentItemType.Completed
                                    : AssessmentItemType.Mistaken
                            )
                        );

                        // Each answer's own questions are flattened in turn, so deeper follow-up
                        // answers are reached as well.
                        checkUp.Children.SelectMany(question => question.Children).ForEach(stack.Enqueue);
                    }
                }
            }
        }
    }
}
