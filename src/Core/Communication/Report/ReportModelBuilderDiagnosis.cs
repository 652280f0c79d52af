/*
 * Grades a user's diagnosis answers into assessment groups on an ActionEvaluation. The path
 * depends on the runtime type of the Diagnoses' UI builder. A disease builder tags the evaluation,
 * then is graded either the extended way, where each valid category is checked with descriptions,
 * or the regular way, where the underlying diagnosis and each secondary category are checked. A
 * syndrome builder gets a single group. Correct answers become Correct or Missing items and
 * unexpected picks become Wrong items; the regular and syndrome paths also count each wrong pick
 * as overappointed.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using static Core.Books.V2.Icd10;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.Data.Report;

namespace Core.Communication.Report
{
    public static class ReportModelBuilderDiagnosis
    {
        /// <summary>
        /// The two type checks are independent, so a builder matching both casts would be graded by
        /// both paths.
        /// </summary>
        public static void AddAssessmentItems(ActionEvaluation actionEvaluation, Diagnoses diagnoses)
        {
            var builderDisease = diagnoses.DiagnosisUiBuilder as DiagnosesDiseaseUiBuilder;
            if (builderDisease != null)
            {
                actionEvaluation.AddAttribute("diagnoses_disease");
                // The extended builder is matched first because it also passes the disease cast
                // above, and it must not fall through to the regular grading.
                if (builderDisease is DiagnosesExtendedDiseaseUiBuilder extended)
                    CheckDiagnosesExtended(actionEvaluation, extended);
                else
                    CheckDiagnosesRegular(actionEvaluation, builderDisease);
            }

            var builderSyndrome = diagnoses.DiagnosisUiBuilder as DiagnosesSyndromeUiBuilder;
            if (builderSyndrome != null)
                CheckDiagnosisSyndromes(actionEvaluation, builderSyndrome);
        }

        static void CheckDiagnosisSyndromes(ActionEvaluation actionEvaluation, DiagnosesSyndromeUiBuilder builder)
        {
            // The group is added before it is filled, so it appears in the report even when it has
            // no items.
            var assessmentGroup = new AssessmentGroup($"{TextData.Get(461)}:");
            actionEvaluation.AddAssessmentElement(assessmentGroup);

            foreach (var syndrome in builder.Correct)
            {
                // Each expected syndrome is Correct if its hash was selected and Missing
                // otherwise; selections are matched only by hash.
                var itemType = builder.Selected.Contains(syndrome.Hash)
                    ? AssessmentItemType.Correct
                    : AssessmentItemType.Missing;
                assessmentGroup.AddAssessmentItem(new AssessmentItem(syndrome.Name, itemType));
            }

            // Only distractors the user picked are listed, each as Wrong and each adding one
            // overappointment.
            foreach (var selectedDistractor in builder.Distractors.Where(d => builder.Selected.Contains(d.Hash)))
            {
                assessmentGroup.AddAssessmentItem(
                    new AssessmentItem($"{selectedDistractor.Name} - {TextData.Get(216)}", AssessmentItemType.Wrong));
                actionEvaluation.AddOverappointed();
            }
        }

        static void CheckDiagnosesRegular(ActionEvaluation actionEvaluation, DiagnosesDiseaseUiBuilder builder)
        {
            CheckDiagnosesUnderlyingRegular(actionEvaluation, builder);
            foreach (var category in DiagnosisTypeExtensions.AllSecondary())
                CheckDiagnosesSecondaryRegular(actionEvaluation, builder, category);
        }

        static void CheckDiagnosesUnderlyingRegular(ActionEvaluation actionEvaluation,
            DiagnosesDiseaseUiBuilder builder)
        {
            // This group is added before any check, so it stays in the report even when no correct
            // underlying diagnosis is defined.
            var assessmentGroup = new AssessmentGroup($"{DiagnosisType.Underlying.GetTextData()}:");
            actionEvaluation.AddAssessmentElement(assessmentGroup);

            // Only the first selected underlying hash is graded; null means the user made no
            // underlying pick.
            var userUnderlyingAnswerHash = builder.SelectedDiseases.TryGetValue(DiagnosisType.Underlying,
                out var underlyingAnswerHashSet)
                ? underlyingAnswerHashSet.FirstOrDefault()
                : null;

            // Without a correct underlying answer the group stays empty and the user's pick is not
            // graded at all.
            if (!builder.CorrectDiseases.TryGetValue(DiagnosisType.Underlying, out var correctDiagnosesAnswer))
                return;
            var correctUnderlyingAnswer = correctDiagnosesAnswer.FirstOrDefault();
            if (correctUnderlyingAnswer == null)
                return;

            // For example, correct hash "A" and pick "A" gives Correct; pick "B" or no pick gives
            // Missing for "A".
            var underlyingCorrect = userUnderlyingAnswerHash == correctUnderlyingAnswer.Hash;
            assessmentGroup.AddAssessmentItem(new AssessmentItem(
                correctUnderlyingAnswer.Icd.Name,
                underlyingCorrect ? AssessmentItemType.Correct : AssessmentItemType.Missing));

            // No pick means only the Missing item, with no Wrong entry and no overappointment.
            if (userUnderlyingAnswerHash == null)
                return;

            if (underlyingCorrect)
                return;

            // The user's wrong pick is looked up in the full underlying list to get its display
            // text; a missing category falls back to an empty list.
            var incorrectUserUnderlyingAnswer = builder.AllDiseases.GetValueOrDefault(DiagnosisType.Underlying,
                    new List<Item>())
                .FirstOrDefault(u => u.Hash == userUnderlyingAnswerHash)?.Icd;
            var incorrectUserUnderlyingAnswerDisplayString = incorrectUserUnderlyingAnswer?.DisplayString;
            assessmentGroup.AddAssessmentItem(new AssessmentItem($"{incorrectUserUnderlyingAnswerDisplayString} - {TextData.Get(216)}",
                AssessmentItemType.Wrong));
            actionEvaluation.AddOverappointed();
        }

        static void CheckDiagnosesSecondaryRegular(ActionEvaluation actionEvaluation, DiagnosesDiseaseUiBuilder builder,
            DiagnosisType category)
        {
            // Categories absent from either dictionary are treated as empty, so a category with
            // nothing expected and nothing picked adds no group.
            var correctAnswers =
                builder.CorrectDiseases.TryGetValue(category, out var correctDiagnoses) ? correctDiagnoses : new List<Item>();
            var userAnswers = builder.SelectedDiseases.TryGetValue(category, out var hashes) ? hashes :
                new HashSet<string>();

            if (correctAnswers.IsNullOrEmpty() && userAnswers.IsNullOrEmpty())
                return;

            var assessmentGroup = new AssessmentGroup($"{category.GetTextData()}:");
            actionEvaluation.AddAssessmentElement(assessmentGroup);

            foreach (var correctAnswer in correctAnswers)
            {
                assessmentGroup.AddAssessmentItem(new AssessmentItem(correctAnswer.Icd.DisplayString,
                    userAnswers.Contains(correctAnswer.Hash) ? AssessmentItemType.Correct : AssessmentItemType.Missing));
            }

            // Picks that match no correct hash are the extras. For example, correct {A, B} and
            // picks {B, C} give A Missing, B Correct, C Wrong and one overappointment.
            var userIncorrectAnswers = userAnswers.Where(a => correctAnswers.All(d => d.Hash != a)).ToList();
            foreach (var userIncorrectAnswerHash in userIncorrectAnswers)
            {
                var incorrectUserAnswer = builder.AllDiseases.GetValueOrDefault(category, new List<Item>())
                    .FirstOrDefault(d => d.Hash == userIncorrectAnswerHash)?.Icd;
                var displayString = incorrectUserAnswer?.DisplayString;
                assessmentGroup.AddAssessmentItem(new AssessmentItem($"{displayString} - {TextData.Get(216)}",
                    AssessmentItemType.Wrong));
                actionEvaluation.AddOverappointed();
            }
        }

        static void CheckDiagnosesExtended(ActionEvaluation actionEvaluation,
            DiagnosesExtendedDiseaseUiBuilder builder)
        {
            // Unlike the regular path, every valid category is walked here, including the
            // underlying one, and each is graded alike.
            foreach (var category in DiagnosisTypeExtensions.AllValid())
                GetExtendedDiagnosisResult(actionEvaluation, builder, category);
        }

        static void GetExtendedDiagnosisResult(ActionEvaluation actionEvaluation,
            DiagnosesExtendedDiseaseUiBuilder builder,
            DiagnosisType category)
        {
            // The group is built first and added at the end only if it gets entries.
            var assessmentGroup = new AssessmentGroup($"{category.GetTextData()}:");
            // Per category, the user's answers map a picked disease hash to an optional
            // description hash.
            var usersAnswers =
                builder.SelectedExtendedDiseases.TryGetValue(category, out var answer)
                    ? answer
                    : new Dictionary<string, Opt<string>>();
            var correctAnswers =
                builder.CorrectExtendedDiseases.TryGetValue(category, out var correct)
                    ? correct
                    : new List<Item>();

            foreach (var correctAnswer in correctAnswers)
            {
                // A correct disease the user did not pick is Missing, and its description is not
                // checked.
                if (!usersAnswers.ContainsKey(correctAnswer.Hash))
                {
                    assessmentGroup.AddAssessmentItem(new AssessmentItem(correctAnswer.Icd.DisplayString,
                        AssessmentItemType.Missing));
                    continue;
                }

                // If the correct answer has a description, the user must have given the same
                // description hash; if it has none, the user must have given none. For example,
                // expected description "D" with user None, or no expected description with user
                // "D", both fail.
                var descriptionCorrect = correctAnswer.CorrectDescription.IsSome(out var correctDescription)
                    ? usersAnswers.TryGetValue(correctAnswer.Hash, out var userDescription) && userDescription.IsSomeAnd(hash => hash == correctDescription.Hash)
                    : usersAnswers.TryGetValue(correctAnswer.Hash, out var userNoDescription) && userNoDescription.IsNone();

                if (descriptionCorrect)
                {
                    // A correct item shows the disease text followed by the expected description's
                    // name, if there is one.
                    var descriptionString = correctAnswer.CorrectDescription.IsSome(out var correctDescriptionElse) ? " " + correctDescriptionElse.Name : string.Empty;
                    assessmentGroup.AddAssessmentItem(new AssessmentItem(correctAnswer.Icd.DisplayString + descriptionString, AssessmentItemType.Correct));
                }
                else
                    assessmentGroup.AddAssessmentItem(new AssessmentItem(correctAnswer.Icd.DisplayString ?? "",
                        AssessmentItemType.Wrong));
            }

            foreach (var userAnswerDiseaseHash in usersAnswers.Keys)
            {
                // Every offered disease has an entry, so only the picked ones are graded. Extra
                // picks, with or without a description, are marked Wrong, which is unlike the
                // regular path.
                if (!builder.SelectedDiseases[category].Contains(userAnswerDiseaseHash) || correctAnswers.Any(i => i.Hash == userAnswerDiseaseHash))
                    continue;

                // Display text for an extra pick comes from the category's full disease list.
                var displayString =
                    builder.AllDiseases[category].First(i => i.Hash == userAnswerDiseaseHash).Icd.DisplayString;
                assessmentGroup.AddAssessmentItem(new AssessmentItem($"{displayString} - {TextData.Get(216)}",
                    AssessmentItemType.Wrong));
            }

            // Categories with no expected answers and no extra picks are left out of the report.
            if (assessmentGroup.HasEntries)
                actionEvaluation.AddAssessmentElement(assessmentGroup);
        }
    }
}
