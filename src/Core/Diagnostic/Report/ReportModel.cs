/*
 * Turns a PreprocessPayload into a finished report. The constructor builds the sections first,
 * then derives every counter and the total score from the action evaluations inside them, and
 * copies titles, scenario identity and vitals from the payload. The score counter is built once
 * and is then shared by TotalScore and the statistics item, so both report the same numbers.
 * IterateLinear later walks the same sections depth-first and hands each item the lateness flag of
 * the evaluation that contains it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.Data.Report;
using Core.Statistics;

namespace Core.Diagnostic.Report
{
    public class ReportModel
    {
        public readonly List<ReportSection> Sections;
        public readonly ScoreCounter ScoreCounter;
        public readonly Dictionary<string, string> VitalInfos;
        public readonly string ScenarioName;
        public readonly string ReportTitle;
        public readonly Statistics.StatisticsData.Item StatData;
        public readonly string Username;
        public readonly string ModeText;
        public readonly ScenarioFilter[] Specializations;
        public readonly string PatientVitalInfo;
        public readonly string ScenarioId;
        public readonly bool Algo;
        public readonly List<(string speechBubbleType, string message)> AiChatHistory;

        public int TotalScore => ScoreCounter.TotalScore;

        public ReportModel(PreprocessPayload p, bool algo, string username, List<(string speechBubbleType, string message)> aiChatHistory)
        {
            // Sections must be built before anything else, because every count and the score below
            // are read from them.
            Sections = ReportModelBuilder.GenerateReportModelSections(p);


            // All sections' evaluations are flattened once, so the four counts below each run over
            // a single list instead of nesting per section.
            List<ActionEvaluation> allAssessmentElements = Sections.SelectMany(s => s.ActionEvaluations).ToList();
            
            // The coefficient scales each section's fractional score before summing, so the total
            // is relative to the completed actions' maximum.
            float coefficientOfGrade = p.CalculateCoefficientOfGrade();
            
            // Convert.ToInt32 rounds half to even, so a sum of 72.5 becomes 72 and 73.5 becomes
            // 74.
            int totalScore = Convert.ToInt32(Sections.Sum(s => coefficientOfGrade * s.TotalFractionScore));
            // Each count sums CountItems over all evaluations, so a report with no evaluations
            // gives zero for every count.
            int totalCorrectAnswers =
                allAssessmentElements.Sum(e => e.CountItems(i => i.Type == AssessmentItemType.NormalAnswer));
            int totalOptimalAnswers =
                allAssessmentElements.Sum(e => e.CountItems(i => i.Type == AssessmentItemType.OptimalAnswer));
            // Late answers are taken from each evaluation's own counter, not from item types.
            int totalNotInTimeAnswers =
                allAssessmentElements.Sum(e => e.NotInTimeCount);
            int totalMissedAnswers =
                allAssessmentElements.Sum(e => e.CountItems(i => i.Type == AssessmentItemType.MissedAnswer));
            ScoreCounter = new ScoreCounter(totalCorrectAnswers, totalOptimalAnswers, totalMissedAnswers,
                totalNotInTimeAnswers, totalScore);
            

            VitalInfos = p.VitalInfos;
            
            // StatData receives the same ScoreCounter instance as the report, so the statistics
            // carry exactly the totals computed above.
            StatData = new Statistics.StatisticsData.Item(p.StartDateTime, p.CaseMode, ScoreCounter);
            ReportTitle = TextData.Get(algo ? TextId.ALGO_REPORT_TITLE : TextId.REPORT_TITLE);
            Username = username;
            ModeText = TextData.GetFullLocalizedTitle(p.CaseMode);
            var patient = p.RuntimeData.Patient;
            // BMI is formatted with the current culture here, so it may differ from the
            // invariant-formatted BMI entry in VitalInfos.
            PatientVitalInfo = $"{patient.GetInfo()} | {TextData.Get(TextId.BMI)}: {patient.BMI}";

            ScenarioName = p.ScenarioName;
            ScenarioId = p.ScenarioId;
            Specializations = p.Specializations;
            Algo = algo;
            // Algorithm reports never carry chat history; a null or empty history is replaced with
            // a fresh empty list so callers need not check for null.
            AiChatHistory = algo || (aiChatHistory.IsNullOrEmpty()) ? new List<(string speechBubbleType, string message)>() : aiChatHistory;
        }

        /// <summary>
        /// Проход по секциям-группам-элементам
        /// </summary>
        public void IterateLinear(Action<ReportSection> onSection = null,
            Action<AssessmentGroup> onGroup = null,
            Action<AssessmentItem, bool> onItem = null)
        {
            // Callbacks fire in this order: a section, then for each group the group followed by
            // its items. Each callback is optional, and a null one is simply skipped.
            foreach (var section in Sections)
            {
                onSection?.Invoke(section);

                foreach (var evaluation in section.ActionEvaluations)
                {
                    foreach (var el in evaluation.AssessmentElements)
                    {
                        // Elements of any other type are silently ignored.
                        switch (el)
                        {
                            case AssessmentGroup group:
                                onGroup?.Invoke(group);

                                foreach (var item in group.AssessmentItems)
                                {
                                    // Grouped items and standalone items both receive the
                                    // enclosing evaluation's NotInTime flag rather than a value of
                                    // their own.
                                    onItem?.Invoke(item, evaluation.NotInTime);
                                }

                                break;
                            case AssessmentItem item:
                                onItem?.Invoke(item, evaluation.NotInTime);
                                break;
                        }
                    }
                }
            }
        }

    }
}
