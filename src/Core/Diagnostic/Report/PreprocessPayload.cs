/*
 * Collects, at construction, the answers, check-table state and loaded reference lists of a
 * diagnostic scenario run into read-only fields for report building, reading each one from a
 * DiagnosticController and its sub-controllers, views and source loader. Most fields take the
 * value the controller exposes. The one merged value is a new dictionary of physical-exam answer
 * texts, built from the auscultation, palpation and percussion views. Vital information is built
 * lazily on the first read of VitalInfos and then cached, so it reflects RuntimeData and the vital
 * answers as they were at that first read. A separate method turns the grades of completed
 * check-table actions into a factor that rescales a point total against 100.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.Data.CheckTable;
using Core.Diagnostic.ScenarioUI.Components.ExtendedDiseaseWindow;
using Core.Livepalp;
using UnityEngine;

namespace Core.Diagnostic.Report
{
    /// <summary>
    /// Readonly only fixes which object each field refers to; the lists, dictionaries and sets
    /// behind these fields stay mutable.
    /// </summary>
    public class PreprocessPayload
    {
        public readonly List<AgePeriodRaw> AgePeriods;
        public readonly ScenarioRuntimeData RuntimeData;
        public readonly Dictionary<string, PhysicalPointAnswerType> PhysicalExamControllerAnswers;
        public readonly CaseMode CaseMode;
        public readonly List<string> LabSelectorControllerPassedAnswers;
        public readonly List<string> ComplaintSelectorControllerPassedAnswers;
        public readonly List<string> AnamnesisLifeSelectorControllerPassedAnswers;
        public readonly List<string> AnamnesisDiseaseSelectorControllerPassedAnswers;
        public readonly List<CheckUpRef> PhysicalExamCheckUps;
        public readonly Dictionary<string, CheckUpRef> AllCheckUpsById;
        public readonly Dictionary<string, List<string>> VisualExamControllerPassedAnswers;
        public readonly Dictionary<string, List<string>> AbdomenPalpationControllerPassedAnswers;
        public readonly Dictionary<string, bool> CheckTableControllerCompletedTriggers;
        public readonly Dictionary<string, PhysicalPointAnswerType> PhysicalExamPassedVitalAnswers;
        public readonly Dictionary<string, string> VisualExamUserSelectedAnswersByCheckUpId;
        public readonly Dictionary<string, string> PhysicalExamsUserSelectedAnswersByCheckUpId;
        public readonly LivePalpReportController.PalpationStats LivePalpStats;
        public readonly HashSet<string> DiagnosisSelectorControllerPassedSyndromsAnswers;
        public readonly List<SyndromeRaw> AllSyndromeList;
        public readonly Dictionary<DiagnosisType, List<string>> DiagnosisSelectorControllerPassedDiseasesAnswers;
        public readonly List<ExtendedDiseaseModel> DiagnosisSelectorControllerPassedExtendedAnswers;
        public readonly DiagnosisStatusType DiagnosisType;
        public readonly Dictionary<DiagnosisType, List<Icd10.Item>> DiagnosisSelectorControllerCorrectDiseasesAnswers;
        public readonly List<Icd10Raw> AllIcd10List;
        public readonly List<string> TreatmentSelectorControllerPassedStandardAnswers;
        public readonly List<ExtendedTreatmentModel> TreatmentSelectorControllerPassedExtendedAnswers;
        public readonly List<Crb65ScoreRaw> AllCrb65ScoreList;
        public readonly List<PlaceTreatmentRaw> PlaceTreatmentList;
        public readonly List<TalvetecRaw> TalvetecList;
        public readonly List<PlaceTreatmentTalvetecRaw> PlaceTreatmentTalvetecList;
        public readonly Dictionary<string, string> InstrumentalSelectorControllerPassedAnswers;
        public readonly List<CheckTableAction> CheckTableActions;
        public readonly List<TrackedCheckTableAction> TrackedCheckTableActions;
        public readonly string ScenarioName;
        public readonly string ScenarioId;
        public readonly ScenarioFilter[] Specializations;
        public readonly DateTime StartDateTime;
        
        /// <summary>
        /// The first read calls GenerateVitalInformation and stores the result. Because that method
        /// never returns null, later reads return the same dictionary without rebuilding it, so
        /// later changes to the patient or to PhysicalExamPassedVitalAnswers are not picked up.
        /// </summary>
        public Dictionary<string, string> VitalInfos => _cachedVitalInfos ?? (_cachedVitalInfos = GenerateVitalInformation());
        private Dictionary<string, string> _cachedVitalInfos;

        /// <summary>
        /// Every source is read through d, so d and each controller, view instrument,
        /// DbRef.SourceLoader, LivePalpController.ReportController and SelectorData touched here
        /// must be non-null, or a NullReferenceException ends construction. GetPalpationStats is
        /// called only here, so LivePalpStats keeps the value returned at this moment.
        /// </summary>
        public PreprocessPayload(DiagnosticController d)
        {
            AgePeriods = d.DbRef.SourceLoader.AgePeriodList;
            RuntimeData = d.RuntimeData;
            
            PhysicalExamControllerAnswers = d.physicalExamController.PassedUserAnswers;
            CaseMode = d.mode;
            LabSelectorControllerPassedAnswers = d.labSelectorController.PassedAnswers;
            CheckTableActions = d.checkTableController.CurrentStatusCheckTable.Actions;
            TrackedCheckTableActions = d.CurrentScenarioModel.AllTrackedActions;

            
            PhysicalExamCheckUps = d.checkTableController.PhysicalExamCheckUps;
            AllCheckUpsById = d.DbRef.CheckUpsRef.CheckUpsById;
            VisualExamControllerPassedAnswers = d.visualExamController.PassedAnswers;
            AbdomenPalpationControllerPassedAnswers = d.AbdPalpationController.PassedAnswers;
            CheckTableControllerCompletedTriggers = d.checkTableController.CompletedTriggers;
            PhysicalExamPassedVitalAnswers = d.physicalExamController.PassedVitalAnswers;

            
            VisualExamUserSelectedAnswersByCheckUpId =
                d.View.InstrumentVisualInspection.UserSelectedAnswerTextByCheckUpId;
            var auscUserSelectedAnswers =
                d.View.InstrumentAuscultation.UserSelectedAnswerTextByCheckUpId;
            var palpationUserSelectedAnswers =
                d.View.InstrumentPalpation.UserSelectedAnswerTextByCheckUpId;
            var percussionUserSelectedAnswers =
                d.View.InstrumentPercussion.UserSelectedAnswerTextByCheckUpId;
            // The auscultation texts are copied first, then palpation and percussion texts are
            // written over them by indexer. A check-up id present in more than one source
            // therefore keeps the last text written, with percussion winning over palpation and
            // palpation over auscultation. For example, an id with auscultation text "x" and
            // percussion text "y" ends as "y". The copy constructor throws if the auscultation
            // dictionary is null.
            PhysicalExamsUserSelectedAnswersByCheckUpId = new(auscUserSelectedAnswers);
            foreach (var pair in palpationUserSelectedAnswers)
            {
                PhysicalExamsUserSelectedAnswersByCheckUpId[pair.Key] = pair.Value;
            }
            foreach (var pair in percussionUserSelectedAnswers)
            {
                PhysicalExamsUserSelectedAnswersByCheckUpId[pair.Key] = pair.Value;
            }

            LivePalpStats = d.LivePalpController.ReportController.GetPalpationStats();
            
            ComplaintSelectorControllerPassedAnswers = d.complaintSelectorController.passedAnswers;
            AnamnesisLifeSelectorControllerPassedAnswers = d.anamnesisLifeSelectorController.passedAnswers;
            AnamnesisDiseaseSelectorControllerPassedAnswers = d.anamnesisDiseaseSelectorController.passedAnswers;
            
            DiagnosisType = d.diagnosisSelectorController.diagnosisType;
            DiagnosisSelectorControllerCorrectDiseasesAnswers = d.diagnosisSelectorController.CorrectDiseasesAnswers;
            DiagnosisSelectorControllerPassedSyndromsAnswers = d.diagnosisSelectorController.PassedSyndromsAnswers;
            AllSyndromeList = d.DbRef.SourceLoader.SyndromeList;
            DiagnosisSelectorControllerPassedDiseasesAnswers = d.diagnosisSelectorController.PassedDiseasesAnswers;
            DiagnosisSelectorControllerPassedExtendedAnswers = d.diagnosisSelectorController.PassedExtendedAnswers;
            AllIcd10List = d.DbRef.SourceLoader.Icd10List;

            TreatmentSelectorControllerPassedStandardAnswers = d.treatmentSelectorController.PassedStandardAnswers;
            TreatmentSelectorControllerPassedExtendedAnswers = d.treatmentSelectorController.PassedExtendedAnswers;
            AllCrb65ScoreList = d.DbRef.SourceLoader.Crb65ScoreList;
            PlaceTreatmentList = d.DbRef.SourceLoader.PlaceTreatmentList;
            TalvetecList = d.DbRef.SourceLoader.TalvetecList;
            PlaceTreatmentTalvetecList = d.DbRef.SourceLoader.PlaceTreatmentTalvetecList;
            
            InstrumentalSelectorControllerPassedAnswers = d.instrumentalSelectorController.PassedAnswers;
            ScenarioName = d.SelectorData.name;
            ScenarioId = d.SelectorData.id;
            StartDateTime = d.StartTime;
            Specializations = d.SelectorData.Specializations;
        }

        /// <summary>
        /// Builds a map from display label to value text in three passes, and later writes replace
        /// earlier ones. A check-up name that equals one of the localized labels therefore
        /// overwrites that entry.
        /// </summary>
        private Dictionary<string, string> GenerateVitalInformation()
        {
            var vitalInfos = new Dictionary<string, string>();
            var patient = RuntimeData.Patient;
            // Separate weight, height and BMI entries appear only when a "weight" vital answer was
            // recorded. BMI is formatted with the invariant culture, so its decimal separator is a
            // dot.
            if (PhysicalExamPassedVitalAnswers.ContainsKey("weight"))
            {
                vitalInfos[TextData.Get(TextId.BODY_WEIGHT)] = patient.Weight;
                vitalInfos[TextData.Get(TextId.BODY_HEIGHT)] = patient.Height;
                vitalInfos[TextData.Get(TextId.BMI)] = patient.BMI.ToString(CultureInfo.InvariantCulture);
            }
            
            // Entries come from the check-up stored under key "7765", if present. Each direct
            // child that has children of its own adds one entry, keyed by that child's name. Its
            // value is the unit data text of the child's first child or, when that has no unit
            // data, the first child's name.
            if (RuntimeData.CheckUpsById.TryGetValue("7765", out var rootElement))
            {
                foreach (var checkUpType in rootElement.Children.Where(vitalType => vitalType.Children.Any()))
                {
                    // The Where filter above guarantees at least one child, so index 0 is always
                    // in range.
                    var vital = checkUpType.Children[0];
                    if (vital.UnitData.IsSome(out var unitData))
                    {
                        vitalInfos[checkUpType.Name] = unitData.ToString();
                    }
                    else
                    {
                        vitalInfos[checkUpType.Name] = vital.Name;
                    }
                }
            }
            // This combined line is written whether or not a weight answer exists, so VitalInfos
            // always holds at least this entry.
            vitalInfos[TextData.Get(TextId.VITAL_DATA)] =
                $"{TextData.Get(TextId.BODY_HEIGHT)}: {patient.Height}, {TextData.Get(TextId.BODY_WEIGHT)}: {patient.Weight}, {TextData.Get(TextId.BMI)}: {patient.BMI}";

            return vitalInfos;
        }

        /// <summary>
        /// Returns 100 divided by the summed grades of completed check-table actions, so a score
        /// equal to that sum maps to 100. For example, completed grades of 20 and 30 sum to 50,
        /// giving a coefficient of 2, and a raw score of 25 becomes 50.
        /// </summary>
        public float CalculateCoefficientOfGrade()
        {
            float maxPossibleTotalPoints = 0; // Максимально возможная сумма очков — это сумма очков всех выполненных действий
            try
            {
                // Only the tracked list is tested for null. A null CheckTableActions throws inside
                // the try and is handled by the catch below.
                if(TrackedCheckTableActions != null)
                {
                    // Null actions and actions at level 0 are excluded. An action without a grade
                    // counts as 0 through OrElse.
                    foreach (var action in CheckTableActions.Where(act => act != null).Where(act => act.Level != 0))
                    {
                        // посмотрим, что это было за выполненное действие
                        var currentScenarioAction = TrackedCheckTableActions.FirstOrDefault(
                            a => a.ID == action.RuntimeId
                        );

                        // The lookup takes the first tracked action whose ID equals the action's
                        // RuntimeId. An action with no tracked match adds nothing.
                        if (currentScenarioAction is not null)
                        {
                            // TakeWhile stops at the first "skip" trigger, so Any is true only
                            // when Triggers is non-empty and its first trigger's ID is not "skip".
                            // A skip later in the list does not matter: triggers [start, skip]
                            // count as completed, while [skip, start] do not.
                            bool isCompleted = currentScenarioAction.Triggers
                                .TakeWhile(valAct => valAct.ID != "skip")
                                .Any();

                            if (isCompleted)
                            {
                                maxPossibleTotalPoints += action.Grade.OrElse(0);
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogError("[REPORT] Can't recalculate coefficientOfGrade. All trigger is null or empty! Check CurrentScenarioModel object...");
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop early but keeps whatever was summed so far, and the
                // method still returns a coefficient instead of rethrowing.
                Debug.LogError("[REPORT] Unexpected exception when recalculate coefficient of grade. Please, check input data." + ex);
            }



            // When nothing was summed, the divisor falls back to 100, which gives a coefficient of
            // 1 and leaves scores unchanged instead of dividing by zero.
            if (maxPossibleTotalPoints == 0)
            {
                maxPossibleTotalPoints = 100f;
            }
            
            float coefficientOfGrade = 100 / maxPossibleTotalPoints; // Поэтому можно получить отношение баллов 100%/кол-во очков тем самым, нормализовав баллы, полученные с раздатки и с отчёта
            
            return coefficientOfGrade;
        }
    }
}
