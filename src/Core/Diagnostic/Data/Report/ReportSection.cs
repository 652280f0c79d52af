using System.Collections.Generic;
using System.Linq;

namespace Core.Diagnostic.Data.Report
{
    /// <summary>
    /// A numbered part of a report (opened by a level-0 check-table action) with its evaluations
    /// and score.
    /// </summary>
    public class ReportSection
    {
        public readonly string Name;
        public readonly int Index;
        public readonly List<ActionEvaluation> ActionEvaluations = new List<ActionEvaluation>();

        /// <summary>Score of the section, 0..100.</summary>
        public int Score { get; private set; }

        /// <summary>The section's share of the total, weighted by the actions' grades.</summary>
        public float TotalFractionScore { get; private set; }

        public ReportSection(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public string Title => $"{Index}. {Name}";
        public string TitleForSummary => Name;
        public bool Empty => ActionEvaluations.Count == 0;

        public int LastActionEvaluationAssessmentElementIndex =>
            ActionEvaluations.Count == 0 ? 0 : ActionEvaluations.Last().LastElementIndex;

        public ActionEvaluation AddActionEvaluation(ActionEvaluation evaluation)
        {
            ActionEvaluations.Add(evaluation);
            return evaluation;
        }

        public void SetScore(int score, double globalScore)
        {
            Score = score;
            TotalFractionScore = (float)globalScore;
        }

        /// <summary>
        /// The percentage shown beside the title; algorithm reports show no grade.
        /// </summary>
        public string GradeText(bool algo) => algo ? string.Empty : $"{Score}%";

        public string GradeHexColor(bool algo)
        {
            if (algo)
            {
                return "#000000";
            }

            return Score >= 80 ? "#2E9E4F" : Score >= 50 ? "#E0A100" : "#D93A3A";
        }
    }
}
