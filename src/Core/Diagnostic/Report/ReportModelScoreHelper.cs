using System;
using Core.Diagnostic.Data.Report;
using UnityEngine;

namespace Core.Diagnostic.Report
{
    public static class ReportModelScoreHelper
    {
        /// <summary>
        /// The section score is the rounded mean of its actions' scores (0..100); the section's
        /// fraction of the total adds each action's score weighted by its grade.
        /// </summary>
        public static void SetReportSectionScore(ReportSection reportSection, PreprocessPayload pp)
        {
            int coreScore = 0;
            double globalScore = 0;
            foreach (var actionEvaluation in reportSection.ActionEvaluations)
            {
                var value = CalculateActionEvaluationScore(actionEvaluation);
                coreScore += value;
                globalScore += value * actionEvaluation.CheckTableActionGrade / 100d;
            }

            var count = Math.Max(1, reportSection.ActionEvaluations.Count);
            var score = Convert.ToInt32(Math.Round((double)coreScore / count, MidpointRounding.AwayFromZero));
            reportSection.SetScore(score, globalScore);
        }

        private static int CalculateActionEvaluationScore(ActionEvaluation actionEvaluation)
        {
            var correctCount = actionEvaluation.CountItems(i => i.Type == AssessmentItemType.Correct);
            var totalCount = Math.Max(1, actionEvaluation.TotalCount);
            var score = 100f * correctCount / totalCount;
            // A late action earns half.
            if (actionEvaluation.NotInTimeCount > 0)
            {
                score /= 2;
            }

            return Mathf.Clamp((int)Math.Round(score, MidpointRounding.AwayFromZero), 0, 100);
        }
    }
}
