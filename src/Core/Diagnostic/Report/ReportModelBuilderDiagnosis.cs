/*
 * Turns a tracked diagnosis step of a case into report rows. AddAssessmentItems picks the syndrome
 * check or the disease check from the payload's diagnosis type, and each check adds titled
 * AssessmentGroups to the ActionEvaluation and fills them with Correct, Missed or Overappointed
 * items. Disease checks take one of two paths. The regular path compares the user's hashes for
 * each DiagnosisType with the runtime ICD-10 answer. The extended path reads the graded state of
 * each ExtendedDiseaseModel. Every row reported as an extra pick also adds one to the evaluation's
 * overappointed count, and display names are looked up by hash with First, so a hash missing from
 * a reference list throws.
 */
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.Data.CheckTable;
using Core.Diagnostic.Data.Report;
using Core.Diagnostic.ScenarioUI.Components.ExtendedDiseaseWindow;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Diagnostic.Report
{
  [PublicAPI]
    public static class ReportModelBuilderDiagnosis
    {
        public static void AddAssessmentItems(
            ActionEvaluation actionEvaluation,
            PreprocessPayload p,
            TrackedCheckTableAction trackedCheckTableAction)
        {
            // The method only proceeds when the action has exactly one trigger, so zero or several
            // triggers add nothing. Diagnosis types other than DiseaseCodes and Syndromes also add
            // nothing.
            if (trackedCheckTableAction.Triggers.Count != 1) return;
            var diagnosisTrigger = trackedCheckTableAction.Triggers.First();
            switch (p.DiagnosisType)
            {
                case DiagnosisStatusType.DiseaseCodes:
                    // Only the disease path marks the evaluation with the disease-diagnosis
                    // attribute, and it does so before any group is added.
                    actionEvaluation.AddAttribute(ReportModelBuilder.DiseaseDiagnoseAttribute);
                    CheckDiagnosisDisease(actionEvaluation, p);
                    break;
                case DiagnosisStatusType.Syndromes:
                    CheckDiagnosisSyndromes(actionEvaluation, p, diagnosisTrigger);
                    break;
            }
        }

        /// <summary>
        /// Lists every syndrome in the trigger's correct answers as Correct when the user passed
        /// its hash and as Missed otherwise. It then lists as Overappointed each runtime distractor
        /// the user picked. A user hash that is neither a correct answer nor a distractor gets no
        /// row.
        /// </summary>
        private static void CheckDiagnosisSyndromes(ActionEvaluation actionEvaluation, PreprocessPayload p, Trigger trigger)
        {
            var mainGroup = new AssessmentGroup($"{TextData.Get(461)}:");
            actionEvaluation.AddAssessmentElement(mainGroup);
            var allUserAnswers = p.DiagnosisSelectorControllerPassedSyndromsAnswers;
            foreach (var syndomeHash in trigger.CorrectAnswers)
            {
                // First throws InvalidOperationException when a correct-answer hash has no entry
                // in AllSyndromeList.
                var syndromeRaw = p.AllSyndromeList.First(s => s.Hash == syndomeHash);
                var answerType = allUserAnswers.Contains(syndomeHash)
                    ? AssessmentItemType.Correct
                    : AssessmentItemType.Missed;
                mainGroup.AddAssessmentItem(new AssessmentItem(syndromeRaw.Name, answerType));
            }

            // Without runtime syndrome data no distractors are graded, so the group holds only
            // Correct and Missed rows.
            if (p.RuntimeData.Syndromes.IsSome(out var runtimeSyndomes))
            {
                var missedDistractors = runtimeSyndomes.Distractor
                    .Where(d => allUserAnswers.Contains(d.Hash))
                    .ToList();
                foreach (var missedDistractor in missedDistractors)
                {
                    mainGroup.AddAssessmentItem(new AssessmentItem(
                        $"{missedDistractor.Name} - {TextData.Get(216)}",
                        AssessmentItemType.Overappointed));
                    // Each picked distractor raises the count by one, so two picked distractors
                    // add 2.
                    actionEvaluation.AddOverappointed(1);
                }
            }
        }

        /// <summary>
        /// Takes the extended path only when runtime ICD-10 data exists and is flagged
        /// IsExtendedDiseases. A missing value falls to the regular path, which receives the Opt
        /// itself and handles the empty case.
        /// </summary>
        private static void CheckDiagnosisDisease(ActionEvaluation actionEvaluation, PreprocessPayload p)
        {
            var runtimeIcd10 = p.RuntimeData.Icd10;
            var extended = runtimeIcd10.IsSome(out Icd10 icd10Value) && icd10Value.IsExtendedDiseases;
            var allUserRegularAnswers = p.DiagnosisSelectorControllerPassedDiseasesAnswers;
            var allUserExtendedAnswers = p.DiagnosisSelectorControllerPassedExtendedAnswers;
            if (extended)
            {
                CheckDiagnosisDiseasesExtended(actionEvaluation, allUserRegularAnswers, allUserExtendedAnswers, icd10Value);
            }
            else
            {
                CheckDiagnosisDiseasesRegular(actionEvaluation, allUserRegularAnswers, runtimeIcd10, p.AllIcd10List);
            }
        }

        /// <summary>
        /// Grades the underlying diagnosis first and then each secondary category in the order
        /// AllSecondary yields, so the groups appear in the report in that order.
        /// </summary>
        private static void CheckDiagnosisDiseasesRegular(
            ActionEvaluation actionEvaluation,
            Dictionary<DiagnosisType, List<string>> allUserAnswers,
            Opt<Icd10> runtimeIcd10,
            List<Icd10Raw> icd10Ref)
        {
            CheckDisagnosesUnderlyingRegular(actionEvaluation, allUserAnswers, runtimeIcd10, icd10Ref);
            foreach (var category in DiagnosisTypeExtensions.AllSecondary())
            {
                CheckDiagnosesSecondaryRegular(actionEvaluation, icd10Ref, runtimeIcd10, allUserAnswers, category);
            }
        }

        private static void CheckDisagnosesUnderlyingRegular(
            ActionEvaluation actionEvaluation,
            Dictionary<DiagnosisType, List<string>> allUserAnswers,
            Opt<Icd10> runtimeIcd10,
            List<Icd10Raw> icd10Ref)
        {
            // The group is added before the early return below, so its header is in the report
            // even when the case has no underlying disease.
            var diagnosisGroup = new AssessmentGroup($"{DiagnosisType.Underlying.GetTextData()}:");
            actionEvaluation.AddAssessmentElement(diagnosisGroup);

            // Only the first hash of the user's Underlying list is graded; a missing key or an
            // empty list gives null.
            var userUnderlyingAnswer = allUserAnswers.TryGetValue(DiagnosisType.Underlying, out var userUnderlyingAnswers)
                ? userUnderlyingAnswers.FirstOrDefault()
                : null;

            // This is null when the runtime Underlying is empty and an empty string when there is
            // no runtime ICD-10 at all; both stop the check below.
            var mainDiseaseHash = runtimeIcd10.IsSome(out var runtimeIcd10Value)
                ? runtimeIcd10Value.Underlying.OrElse(null)?.Hash
                : string.Empty;
            if (mainDiseaseHash.IsNullOrEmpty())
            {
                return;
            }

            var mainDiseaseName = icd10Ref
                .First(i => i.Hash == mainDiseaseHash)
                .DisplayString;

            var correctlyMarked = userUnderlyingAnswer == mainDiseaseHash;
            
            var entry = new AssessmentItem(mainDiseaseName,
                correctlyMarked
                    ? AssessmentItemType.Correct
                    : AssessmentItemType.Missed);
            diagnosisGroup.AddAssessmentItem(entry);

            // Example: with expected hash A and user pick B, A is listed as Missed, then B is
            // listed as Overappointed with the suffix text and the count rises by 1. If the user
            // picked nothing, only A is listed, as Missed.
            if (userUnderlyingAnswer == null) return;
            if (correctlyMarked) return;
            var userIncorrectAnswerName = icd10Ref
                .First(i => i.Hash == userUnderlyingAnswer)
                .DisplayString;
            var incorrectEntry = new AssessmentItem($"{userIncorrectAnswerName} - {TextData.Get(216)}",
                AssessmentItemType.Overappointed);
            diagnosisGroup.AddAssessmentItem(incorrectEntry);
            actionEvaluation.AddOverappointed(1);
        }


        /// <summary>
        /// Builds one secondary category's group. Expected hashes come from the matching runtime
        /// ICD-10 list, or from an empty list when there is no runtime value. Categories other than
        /// Concomitant, Background and Complication throw.
        /// </summary>
        private static void CheckDiagnosesSecondaryRegular(
            ActionEvaluation actionEvaluation,
            List<Icd10Raw> icd10Ref,
            Opt<Icd10> runtimeIcd10,
            Dictionary<DiagnosisType, List<string>> allUserAnswers,
            DiagnosisType category)
        {
            var rightAnswerList = runtimeIcd10.IsSome(out var runtimeIcd10Value)
                ? (category switch
                {
                    DiagnosisType.Concomitant => runtimeIcd10Value.Concomitant,
                    DiagnosisType.Background => runtimeIcd10Value.Background,
                    DiagnosisType.Complication => runtimeIcd10Value.Complication,
                    _ => throw new ArgumentOutOfRangeException(nameof(category), category, null)
                }).Select(d => d.Hash).ToList()
                : new List<string>();
            var userAnswers = allUserAnswers.GetValueOrDefault(category) ?? new List<string>();
            // Нет записей об этом типе диагностирования - скип
            if (rightAnswerList.IsNullOrEmpty() && userAnswers.IsNullOrEmpty()) return;

            var diagnosisGroup = new AssessmentGroup($"{category.GetTextData()}:");
            actionEvaluation.AddAssessmentElement(diagnosisGroup);
            // Each expected disease is Correct if the user listed its hash under this same
            // category and Missed otherwise; a hash listed under another category does not count
            // here.
            foreach (var diseaseHash in rightAnswerList)
            {
                var diseaseName = icd10Ref.First(i => i.Hash == diseaseHash)
                    .DisplayString;
                diagnosisGroup.AddAssessmentItem(new AssessmentItem(diseaseName,
                    userAnswers.Contains(diseaseHash)
                        ? AssessmentItemType.Correct
                        : AssessmentItemType.Missed));
            }


            // Except yields the distinct user hashes that were not expected, so a hash picked
            // twice is reported and counted once. Example: expected {A,B} and user {B,C,C} gives A
            // Missed, B Correct and one Overappointed row for C.
            var userIncorrectAnswers = userAnswers.Except(rightAnswerList);
            foreach (var userIncorrectAnswer in userIncorrectAnswers)
            {
                var userIncorrectAnswerName = icd10Ref
                    .First(i => i.Hash == userIncorrectAnswer)
                    .DisplayString;
                var incorrectEntry = new AssessmentItem($"{userIncorrectAnswerName} - {TextData.Get(216)}",
                    AssessmentItemType.Overappointed);
                diagnosisGroup.AddAssessmentItem(incorrectEntry);
                actionEvaluation.AddOverappointed(1);
            }
        }


        /// <summary>
        /// Follows the same order as the regular path, but grading relies on ExtendedDiseaseModel
        /// states and the runtime ICD-10 value is known to exist.
        /// </summary>
        private static void CheckDiagnosisDiseasesExtended(
            ActionEvaluation actionEvaluation,
            Dictionary<DiagnosisType, List<string>> allUserRegularAnswers,
            List<ExtendedDiseaseModel> allUserExtendedAnswers,
            Icd10 runtimeIcd10)
        {
            CheckDiagnosesUnderlyingExtended(actionEvaluation, allUserRegularAnswers, allUserExtendedAnswers, runtimeIcd10);
            foreach (var category in DiagnosisTypeExtensions.AllSecondary())
            {
                CheckDiagnosesSecondaryExtended(actionEvaluation, runtimeIcd10, allUserRegularAnswers, allUserExtendedAnswers, category);
            }
        }

        private static void CheckDiagnosesUnderlyingExtended(
            ActionEvaluation actionEvaluation,
            Dictionary<DiagnosisType, List<string>> allUserAnswers,
            List<ExtendedDiseaseModel> allUserExtendedAnswers,
            Icd10 runtimeIcd10)
        {
            // Unlike the regular path, this returns before adding the group, so no underlying
            // header appears when the case has none.
            var mainDiseaseHash = runtimeIcd10.Underlying.OrElse(null)?.Hash;
            if (mainDiseaseHash.IsNullOrEmpty())
            {
                return;
            }

            var diagnosisGroup = new AssessmentGroup($"{DiagnosisType.Underlying.GetTextData()}:");
            actionEvaluation.AddAssessmentElement(diagnosisGroup);
            // The expected disease is always graded through its extended model first.
            GetExtendedDiagnosisResult(diagnosisGroup, allUserExtendedAnswers, mainDiseaseHash, DiagnosisType.Underlying);
            var userUnderlyingAnswer = allUserAnswers.TryGetValue(DiagnosisType.Underlying, out var userUnderlyingAnswers)
                ? userUnderlyingAnswers.FirstOrDefault()
                : null;
            
            // No entry or an empty list yields no extracted hash, so nothing more is graded.
            if (userUnderlyingAnswer == null) return;
            // When the user's first Underlying hash differs, that pick is graded as a second row
            // and counted as one overappointment, whatever status its model gives.
            if (mainDiseaseHash == userUnderlyingAnswer) return;

            GetExtendedDiagnosisResult(diagnosisGroup, allUserExtendedAnswers, userUnderlyingAnswer, DiagnosisType.Underlying);
            actionEvaluation.AddOverappointed(1);
        }

        /// <summary>
        /// Maps the model found for diseaseHash to one row. Its AnswerStatus gives a first verdict,
        /// and an unknown status throws.
        /// </summary>
        private static void GetExtendedDiagnosisResult(
            AssessmentGroup group,
            List<ExtendedDiseaseModel> allUserExtendedAnswers,
            string diseaseHash,
            DiagnosisType category)
        {
            var answer = allUserExtendedAnswers.FirstOrDefault(x => x.Hash == diseaseHash);
            var markedType = answer.AnswerStatus switch
            {
                ExtendedDiseaseModel.RegisteredStatus.Correct => AssessmentItemType.Correct,
                ExtendedDiseaseModel.RegisteredStatus.None => AssessmentItemType.Missed,
                ExtendedDiseaseModel.RegisteredStatus.Incorrect => AssessmentItemType.Overappointed,
                ExtendedDiseaseModel.RegisteredStatus.RegisteredDistractor => AssessmentItemType.Overappointed,
                _ => throw new ArgumentOutOfRangeException()
            };
            // For a model outside its correct category that is not a distractor, the status is
            // overridden: Missed when its CorrectDiagnosisType is the category being built,
            // Overappointed otherwise. For example, a model whose CorrectDiagnosisType is
            // Background yields Missed in the Background group but Overappointed in the
            // Concomitant group.
            if (!answer.IsCorrectCategory && !answer.IsDistractor)
            {
                markedType = answer.CorrectDiagnosisType == category
                    ? AssessmentItemType.Missed
                    : AssessmentItemType.Overappointed;
            }

            string expectedTextData;
            // Distractors always show the short text with the suffix. A Missed row shows the short
            // text only when no extended answer was selected under this category, which also holds
            // for an empty list. All other rows show the text with its description.
            if (answer.AnswerStatus == ExtendedDiseaseModel.RegisteredStatus.RegisteredDistractor)
            {
                expectedTextData = $"{answer.GetStringValueWithoutDescription()} - {TextData.Get(216)}";
            }
            else if (markedType == AssessmentItemType.Missed && allUserExtendedAnswers.All(a => a.SelectedDiagnosisType != category))
            {
                expectedTextData = answer.GetStringValueWithoutDescription();
            }
            else
            {
                expectedTextData = answer.GetStringValueWithDescription();
            }
            
            group.AddAssessmentItem(new AssessmentItem(expectedTextData, markedType));
        }

        /// <summary>
        /// Grades each expected hash, then each distinct unexpected user hash, through
        /// GetExtendedDiagnosisResult. Only the unexpected hashes add to the overappointed count,
        /// one per hash, even if their row ends up Missed.
        /// </summary>
        private static void CheckDiagnosesSecondaryExtended(
            ActionEvaluation actionEvaluation,
            Icd10 runtimeIcd10,
            Dictionary<DiagnosisType, List<string>> allUserRegularAnswers,
            List<ExtendedDiseaseModel> allUserExtendedAnswers,
            DiagnosisType category)
        {
            var rightAnswerList = (category switch
            {
                DiagnosisType.Concomitant => runtimeIcd10.Concomitant,
                DiagnosisType.Background => runtimeIcd10.Background,
                DiagnosisType.Complication => runtimeIcd10.Complication,
                _ => throw new ArgumentOutOfRangeException(nameof(category), category, null)
            }).Select(d => d.Hash).ToList();
            // Unexpected picks come from the regular per-category answer lists, while their rows
            // are built from the extended models.
            var userAnswers = allUserRegularAnswers.GetValueOrDefault(category) ?? new List<string>();
            // Нет записей об этом типе диагностирования - скип
            if (rightAnswerList.IsNullOrEmpty() && userAnswers.IsNullOrEmpty()) return;

            var diagnosisGroup = new AssessmentGroup($"{category.GetTextData()}:");
            actionEvaluation.AddAssessmentElement(diagnosisGroup);


            foreach (var diseaseHash in rightAnswerList)
            {
                GetExtendedDiagnosisResult(diagnosisGroup, allUserExtendedAnswers, diseaseHash, category);
            }

            var incorrectUserAnswers = userAnswers.Except(rightAnswerList).ToList();
            foreach (var incorrectAnswer in incorrectUserAnswers)
            {
                GetExtendedDiagnosisResult(diagnosisGroup, allUserExtendedAnswers, incorrectAnswer, category);
                actionEvaluation.AddOverappointed(1);
            }
        }
    }
}
