/*
 * Collects everything a finished case report needs into one read-only model. The constructor
 * builds the report sections from the communication modules. It then derives the score totals from
 * those sections and the progress tracker, and copies scenario, user and patient details out of
 * the payload. The sections must exist before the score counter, because the counter sums over
 * them, and the statistics item in turn takes that counter. Callers read the fields directly or
 * walk the section tree in order through IterateLinear, and instances come from the nested Zenject
 * factory.
 */
using Core.Books;
using Core.Diagnostic.Data.Report;
using Core.Statistics;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Core.Communication.Report
{
    [UsedImplicitly]
    public class ReportModel
    {
        public readonly List<ReportSection> Sections;
        public readonly ScoreCounter ScoreCounter;
        public readonly StatisticsData.Item StatData;
        public readonly string ScenarioName;
        public readonly string ScenarioId;
        public readonly bool Algo;
        public readonly string ReportTitle;
        public readonly string Username;
        public readonly string ModeText;
        public readonly Books.V2.Source.ScenarioFilter[] Specializations;
        public readonly string PatientVitalInfo;
        public readonly Dictionary<string, string> VitalInfos;
        public readonly List<(string aiPhrase, string speech)> AiChatHistory;
        /// <summary>
        /// Delegates to the counter, so it equals the rounded total computed once in
        /// CreateScoreCounter.
        /// </summary>
        public int TotalScore => ScoreCounter.TotalScore;

        public ReportModel(ReportGenerationPayload payload, CommunicationModulesProvider communicationModulesProvider)
        {
            // Unwrap takes the modules out of their optional wrapper, so building a report depends
            // on them having been set.
            var communicationModules = communicationModulesProvider.CommunicationModules.Unwrap();
            Sections = ReportModelBuilder.GenerateReportModelSections(communicationModules);
            ScoreCounter = CreateScoreCounter(Sections, communicationModules.ProgressTracker);

            StatData = new(payload.StartDateTime, payload.CaseMode, ScoreCounter);
            ScenarioName = payload.SelectorData.name;
            ScenarioId = payload.SelectorData.id;
            Algo = payload.Algo;
            // The title text differs between Algo mode and the regular mode.
            ReportTitle = TextData.Get(Algo ? 610 : 289);
            Username = payload.Username;
            ModeText = TextData.GetFullLocalizedTitle(payload.CaseMode);
            Specializations = payload.SelectorData.Specializations;
            PatientVitalInfo = CreatePatientVitalInfo(payload.RuntimeData.Patient);
            VitalInfos = CreateVitalInfos(payload.RuntimeData.Patient, payload.RuntimeData.CheckUpsById);
            // In Algo mode the history is a new empty list and the chat panel is never read.
            AiChatHistory = Algo
                ? new()
                : communicationModules.CommunicationView.aiChatPanel.ChatHistory;
        }

        /// <summary>
        /// Maps a display label to a value string: one entry per measurable vital, plus one
        /// combined height, weight and BMI entry.
        /// </summary>
        private static Dictionary<string, string> CreateVitalInfos(
            Books.V2.Patient patient,
            Dictionary<string, Books.V2.CheckUpRef> runtimeCheckUpsById)
        {
            var result = new Dictionary<string, string>();

            // When the check-up with this fixed ID is absent, the result holds only the combined
            // body entry added below.
            if (runtimeCheckUpsById.TryGetValue("7765", out var vitalsRoot))
            {
                // Обрабатываем "простые" виталики, у которых вместо действий указываются измеряемые значения
                var simpleVitals = vitalsRoot.Children.Where(vitalType => vitalType.Children.Any());
                
                foreach (var vitalType in simpleVitals)
                {
                    // Only the first child of each vital type is shown. Its unit data text is
                    // preferred, and its name is the fallback.
                    var vitalMeasurement = vitalType.Children[0];
                    if (vitalMeasurement.UnitData.IsSome(out var unitData))
                    {
                        // The indexer overwrites, so a later vital type with the same name
                        // replaces an earlier one.
                        result[vitalType.Name] = unitData.ToString();
                    }
                    else
                    {
                        result[vitalType.Name] = vitalMeasurement.Name;
                    }
                }
            }

            // Written last, so it replaces any vital that happens to have the same label.
            result[TextData.Get(388)] = $"{TextData.Get(91)}: {
                patient.Height}, {
                TextData.Get(93)}: {
                patient.Weight}, {
                TextData.Get(95)}: {
                patient.BMI
            }";

            return result;
        }

        private static ScoreCounter CreateScoreCounter(List<ReportSection> sections, ProgressTracker progressTracker)
        {
            List<ActionEvaluation> actionEvaluations = sections
                .SelectMany(s => s.ActionEvaluations)
                .ToList();

            // The grade coefficient scales every section's fractional score the same way.
            float coefficientOfGrade = progressTracker.CalculateCoefficientOfGrade();

            // Convert.ToInt32 rounds to the nearest integer with ties to even. For example, a
            // coefficient of 0.5 with section scores 40 and 25 gives 32.5, which becomes 32.
            int totalScore = Convert.ToInt32(
                sections.Sum(s => coefficientOfGrade * s.TotalFractionScore)
            );

            // Counts run over the evaluations of all sections together, not per section.
            var correctActions = actionEvaluations
                .Sum(e => e.CountItems(i => i.Type == AssessmentItemType.Done));

            var additionalActions = actionEvaluations
                .Sum(e => e.CountItems(i => i.Type == AssessmentItemType.Done_Additional));

            // Late actions are counted from each evaluation's own NotInTimeCount, separately from
            // the item types.
            int notInTime = actionEvaluations.Sum(e => e.NotInTimeCount);

            int missedActions = actionEvaluations
                .Sum(e => e.CountItems(i => i.Type == AssessmentItemType.Missed));

            return new(correctActions, additionalActions, missedActions, notInTime, totalScore);
        }

        private static string CreatePatientVitalInfo(Books.V2.Patient patient)
        {
            float bmi = patient.BMI;
            return $"{patient.GetInfo()} | {TextData.Get(95)}: {bmi}";
        }

        /// <summary>
        /// Visits sections in list order, then each evaluation's elements. A group is reported
        /// before its own items, and a standalone item is reported directly. Every item is passed
        /// its evaluation's NotInTime flag, and any callback left null is simply not called.
        /// </summary>
        public void IterateLinear(Action<ReportSection> onSection = null,
            Action<AssessmentGroup> onGroup = null, Action<AssessmentItem, bool> onItem = null)
        {
            foreach (var section in Sections)
            {
                onSection?.Invoke(section);

                foreach (var evaluation in section.ActionEvaluations)
                {
                    foreach (var element in evaluation.AssessmentElements)
                    {
                        // Elements that are neither a group nor an item fall through the switch
                        // and are ignored.
                        switch (element)
                        {
                            case AssessmentGroup group:
                                onGroup?.Invoke(group);
                                foreach (var item in group.AssessmentItems)
                                {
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

        /// <summary>
        /// Zenject's placeholder factory takes the payload as its argument and injects the modules
        /// provider when it creates the model.
        /// </summary>
        [UsedImplicitly]
        public class Factory : PlaceholderFactory<ReportGenerationPayload, ReportModel>
        {
        }
    }
}
