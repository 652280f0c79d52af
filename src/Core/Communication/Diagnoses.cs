/*
 * Collects a scenario's correct ICD-10 diagnoses (main, comorbidity, background, complication) and
 * shuffled distractors, then picks a UI builder for either diseases or syndromes. A scenario must
 * use exactly one of the two. If it mixes them or has neither, an error is logged and no builder
 * is set, which HasBuilder reports. Observer case mode skips distractors and marks the builder as
 * forbidden. Build only forwards to the chosen builder.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using static Core.Books.V2.Icd10;
using Core.Common;
using ModestTree;
using UnityEngine;

namespace Core.Communication
{
    public class Diagnoses
    {
        public bool HasBuilder => DiagnosisUiBuilder != null;
        public readonly IDiagnosesUiBuilder DiagnosisUiBuilder;

        /// <summary>
        /// Holds only the correct categories; a category with no entries gets no key.
        /// </summary>
        public readonly Dictionary<DiagnosisType, List<Item>> CorrectDiseasesAnswers = new();

        public Diagnoses(CommunicationModules modules)
        {
            var runtimeData = modules.Data.ScenarioRuntimeData;
            var selectorData = modules.Data.ScenarioSelectorData;
            var caseMode = modules.Data.CaseMode;

            // The answers handed to the UI builder. Each category gets its own list, separate from
            // the one in CorrectDiseasesAnswers, so a change made through one dictionary does not
            // show in the other.
            var diagnosesAnswers = new Dictionary<DiagnosisType, List<Item>>();
            CorrectDiseasesAnswers.Clear();

            var diagnosesDistractors = new List<Item>();

            if (runtimeData.Icd10.IsSome(out var icd10))
            {
                if (icd10.Underlying.IsSome(out var underlying))
                {
                    diagnosesAnswers.Add(DiagnosisType.MainDisease, new() { underlying });
                    CorrectDiseasesAnswers.Add(DiagnosisType.MainDisease, new() { underlying });
                }

                if (icd10.Concomitant.Any())
                {
                    diagnosesAnswers.Add(DiagnosisType.Comorbidity, icd10.Concomitant.ToList());
                    CorrectDiseasesAnswers.Add(DiagnosisType.Comorbidity, icd10.Concomitant.ToList());
                }

                if (icd10.Background.Any())
                {
                    diagnosesAnswers.Add(DiagnosisType.BackgroundDisease, icd10.Background.ToList());
                    CorrectDiseasesAnswers.Add(DiagnosisType.BackgroundDisease, icd10.Background.ToList());
                }

                if (icd10.Complication.Any())
                {
                    diagnosesAnswers.Add(DiagnosisType.Complication, icd10.Complication.ToList());
                    CorrectDiseasesAnswers.Add(DiagnosisType.Complication, icd10.Complication.ToList());
                }

                // Distractors are left out in Observer mode, so hasDiseaseDistractors is false
                // there.
                if (icd10.Distractor.Any() && caseMode != CaseMode.Observer)
                {
                    var distractorsShuffled = icd10.Distractor.Shuffle().ToList();
                    diagnosesDistractors.AddRange(distractorsShuffled);
                }
            }

            var hasDiseaseAnswer = diagnosesAnswers.Any();
            var hasDiseaseDistractors = diagnosesDistractors.Any();
            var hasSyndromesBlock = runtimeData.Syndromes.IsSome(out var syndromes);
            var hasSyndromesAnswer = hasSyndromesBlock && syndromes.Correct.Any();
            var hasSyndromesDistractors = hasSyndromesBlock && syndromes.Distractor.Any();
            // With disease answers, any syndrome answer or syndrome distractor stops construction;
            // without them, syndrome answers are required and disease distractors stop it. For
            // example, a main disease plus a syndrome distractor logs an error and returns with no
            // builder.
            if (hasDiseaseAnswer)
            {
                if (hasSyndromesAnswer)
                {
                    Debug.LogError($"Scenario {selectorData.id} has BOTH diseases and syndromes. UI button will be disabled.");
                    return;
                }

                if (hasSyndromesDistractors)
                {
                    Debug.LogError($"Scenario {selectorData.id} has diseases and syndrome distractors. UI button will be disabled.");
                    return;
                }
            }
            else
            {
                if (!hasSyndromesAnswer)
                {
                    Debug.LogError($"Scenario {selectorData.id} does not have diseases or syndromes. UI button will be disabled.");
                    return;
                }

                if (hasDiseaseDistractors)
                {
                    Debug.LogError($"Scenario {selectorData.id} has syndromes with disease distractors. UI button will be disabled.");
                    return;
                }
            }


            var triggerProcessor = modules.ProgressTracker.TriggerProcessor;
            // Observer mode is passed to every builder as forbidden.
            var isDiagnosesForbidden = modules.Data.CaseMode == CaseMode.Observer;

            // NOTE: diseases
            if (hasDiseaseAnswer)
            {
                // icd10 is assigned here, because disease answers can only come from the ICD-10
                // block.
                if (icd10.IsExtendedDiseases)
                {
                    DiagnosisUiBuilder =
                        new DiagnosesExtendedDiseaseUiBuilder(triggerProcessor, diagnosesAnswers, diagnosesDistractors, isDiagnosesForbidden);
                }
                else
                {
                    DiagnosisUiBuilder =
                        new DiagnosesDiseaseUiBuilder(triggerProcessor, diagnosesAnswers, diagnosesDistractors, isDiagnosesForbidden);
                }
            }
            else  // NOTE: syndromes
            {
                // syndromes is assigned here, because this branch is reached only when syndrome
                // answers exist.
                DiagnosisUiBuilder =
                    new DiagnosesSyndromeUiBuilder(syndromes, isDiagnosesForbidden, triggerProcessor);
            }
        }

        /// <summary>
        /// Needs a chosen builder; HasBuilder tells whether the constructor returned early without
        /// one.
        /// </summary>
        public void Build(CommunicationUniversalPanelViewController vc, System.Action onPanelHide)
        {
            DiagnosisUiBuilder.Build(vc, onPanelHide);
        }
    }
}
