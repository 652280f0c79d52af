/*
 * Adds one item per anamnesis question, the questions being the grandchildren of the dialog's root
 * check-up. A question is Done only when the dialog's report answers map it to true, and nothing
 * is added when there is no root.
 */
using Core.Books.V2;
using Core.Diagnostic.Data.Report;
using System.Collections.Generic;
using System.Linq;

namespace Core.Communication.Report
{
    public static class ReportModelBuilderAnamnesis
    {
        public static void AddAssessmentItems(ActionEvaluation actionEvaluation, DialogAnamnesis dialogAnamnesis)
        {
            if (!dialogAnamnesis.RootCheckUpRef.IsSome(out var rootCheckUpRef)) return;

            foreach (var question in rootCheckUpRef.Children.SelectMany(group => group.Children))
            {
                actionEvaluation.AddAssessmentElement(new AssessmentItem(
                    question.Name, dialogAnamnesis.ReportAnswers.GetValueOrDefault(question, false)
                        ? AssessmentItemType.Done
                        : AssessmentItemType.Missed));
            }
        }
    }
}
