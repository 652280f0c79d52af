/*
 * Adds report entries for a complaints dialog, one unit per sub-complaint, where sub-complaints
 * are grandchildren of the root. Its questions are the grandchildren of the sub-complaint, and
 * then of each question found, gathered breadth-first. A sub-complaint with no questions becomes a
 * single item. Otherwise it becomes a group, named with a trailing colon, holding one item per
 * question in queue order. A question missing from the report answers counts as Missed.
 */
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.Data.Report;
using System.Collections.Generic;
using System.Linq;

namespace Core.Communication.Report
{
    public static class ReportModelBuilderComplaint
    {
        public static void AddAssessmentItems(ActionEvaluation actionEvaluation, DialogComplaints dialogComplaints)
        {
            if (!dialogComplaints.RootCheckUpRef.IsSome(out var rootCheckUpRef)) return;

            Dictionary<CheckUpRef, bool> answers = dialogComplaints.ReportAnswers;

            bool Complete(CheckUpRef complaint)
            {
                return answers.GetValueOrDefault(complaint, false);
            }

            foreach (var complaint in rootCheckUpRef.Children)
            {
                foreach (var subComplaint in complaint.Children)
                {
                    var questions = new Queue<CheckUpRef>();
                    subComplaint.Children
                        .SelectMany(question => question.Children)
                        .ForEach(questions.Enqueue);

                    if (questions.Count == 0)
                    {
                        actionEvaluation.AddAssessmentElement(new AssessmentItem(
                            subComplaint.Name, Complete(subComplaint)
                                ? AssessmentItemType.Done
                                : AssessmentItemType.Missed));
                    }
                    else
                    {
                        var assessmentGroup = new AssessmentGroup(subComplaint.Name + ":");
                        actionEvaluation.AddAssessmentElement(assessmentGroup);

                        while (questions.Any())
                        {
                            CheckUpRef complaintCheckUp = questions.Dequeue();
                            assessmentGroup.AddAssessmentItem(new AssessmentItem(
                                complaintCheckUp.Name, Complete(complaintCheckUp)
                                    ? AssessmentItemType.Done
                                    : AssessmentItemType.Missed));

                            // Follow-up questions join the end of the queue, so the group lists
                            // every level breadth-first: first Q1 and Q2, then Q1's follow-ups.
                            complaintCheckUp.Children
                                .SelectMany(question => question.Children)
                                .ForEach(questions.Enqueue);
                        }
                    }
                }
            }
        }
    }
}
