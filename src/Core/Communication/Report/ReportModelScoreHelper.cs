/*
 * Turns assessment items into scores. Each evaluation gets a 0–100 percent of Correct items, and
 * these percents are averaged into the section score. A separate global score sums each percent
 * weighted by the evaluation's check-table grade.
 */
using System;
using Core.Diagnostic.Data.Report;
using UnityEngine;

namespace Core.Communication.Report
{
    public static class ReportModelScoreHelper
    {

        public static void SetReportSectionScore(ReportSection reportSection)
        {
            int coreScore = 0;
            double globalScore = 0;
            foreach (var actionEvaluation in reportSection.ActionEvaluations)
            {
                var value = CalculateActionEvaluationScore(actionEvaluation);
                coreScore += value;
                // The grade is read as a percentage weight; for example, an evaluation score of 80
                // with grade 50 adds 40 to the global score.
                globalScore += (value * actionEvaluation.CheckTableActionGrade) / 100d;
            }
            
            // An empty section is counted as one evaluation, so it scores 0 instead of dividing
            // zero by zero.
            var score = Convert.ToInt32(Math.Round((Convert.ToDouble(coreScore) /
                                                    Convert.ToDouble(Math.Max(1, reportSection.ActionEvaluations.Count))), MidpointRounding.AwayFromZero));
            
            reportSection.SetScore(score, globalScore);
        }

        static int CalculateActionEvaluationScore(ActionEvaluation actionEvaluation)
        {
            var correctCount = actionEvaluation.CountItems(i => i.Type == AssessmentItemType.Correct);
            var totalCount = actionEvaluation.TotalCount;
            if (totalCount == 0)
                totalCount = 1;

            // This is the percent of Correct items among the evaluation's total. A total of 0 is
            // treated as 1 to avoid dividing by zero. For example, 3 correct of 4 gives 75, and if
            // any action was late this halves to 37.5, which rounds away from zero to 38; the
            // result is then clamped to 0–100.
            var actionEvaluationScore = 100f * correctCount / totalCount;

            if (actionEvaluation.NotInTimeCount > 0)
                actionEvaluationScore /= 2;

            return Mathf.Clamp((int)Math.Round(actionEvaluationScore, MidpointRounding.AwayFromZero), 0, 100);
        }

    }
}
