/*
 * Builds the treatment section of a diagnostic report by comparing what the user passed through
 * the treatment selector with what the runtime data marks as correct or as distractors.
 * AddAssessmentItems runs three stages in order: single-answer fields, then one standard group per
 * treatment category, then an extended treatment group. Each stage turns answers into
 * AssessmentItem entries typed Correct, Missed or OverAppointed inside AssessmentGroup objects
 * attached to the shared ActionEvaluation. Some over-appointed treatments also raise the
 * evaluation's overappointed count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Diagnostic.Data.Report;

namespace Core.Diagnostic.Report
{
    public static class ReportModelBuilderTreatment
    {
        public static void AddAssessmentItems(ActionEvaluation actionEvaluation, PreprocessPayload p)
        {
            AddSingleAnswerFieldTreatments(actionEvaluation, p);
            CheckStandardTreatments(actionEvaluation, p);

            // The extended group runs only when Atccs is present and flagged extended.
            // Non-extended Atccs items are folded into the StandardAtc group in
            // CheckAndAddStandardTreatmentResults instead, so each Atccs set is judged by exactly
            // one of the two paths.
            if (p.RuntimeData.Atccs.IsSome(out var atccs) && atccs.IsExtendedTreatments)
            {
                CheckExtendedTreatments(actionEvaluation, p);
            }
        }

        private static void AddSingleAnswerFieldTreatments(ActionEvaluation actionEvaluation, PreprocessPayload p)
        {
            var runtimeData = p.RuntimeData;
            List<string> passedStandardAnswers = p.TreatmentSelectorControllerPassedStandardAnswers;
            
            // Each field is judged against the same passed standard answer list, and a field whose
            // runtime value is absent adds nothing.
            CheckSingleAnswerField(actionEvaluation, TextData.Get(408), runtimeData.Crb65Score, p.AllCrb65ScoreList, passedStandardAnswers);
            CheckSingleAnswerField(actionEvaluation, TextData.Get(409), runtimeData.PlaceTreatment, p.PlaceTreatmentList, passedStandardAnswers);
            CheckSingleAnswerField(actionEvaluation, TextData.Get(462), runtimeData.Talvetec, p.TalvetecList, passedStandardAnswers);
            CheckSingleAnswerField(actionEvaluation, TextData.Get(463), runtimeData.PlaceTreatmentTalvetec, p.PlaceTreatmentTalvetecList, passedStandardAnswers);
        }

        /// <summary>
        /// Adds one group holding the runtime answer for a single-answer field. The group is
        /// attached to the evaluation before its item is added, and unlike the standard groups it
        /// is attached without a HasEntries check.
        /// </summary>
        private static void CheckSingleAnswerField<T>(ActionEvaluation actionEvaluation, string headerText,
            Common.Opt<T> runtime, List<T> all, List<string> passedAnswers) where T : ITreatmentSingleAnswer
        {
            if (!runtime.IsSome(out var actualRuntime)) return;
            
            var group = new AssessmentGroup($"{headerText}:");
            actionEvaluation.AddAssessmentElement(group);
            
            // Correct when the runtime hash is among the passed answers by exact match. Otherwise
            // the result is OverAppointed if any hash from the full option list matches a passed
            // answer ignoring case, else Missed. Example: runtime "A", all ["A","B"], passed
            // ["b"]: "A" is not passed but "B" matches "b", so the result is OverAppointed.
            var runtimeType = passedAnswers.Contains(actualRuntime.Hash)
                ? AssessmentItemType.Correct
                : IsExistsAnswerInList(all.Select(x => x.Hash).ToList(), passedAnswers)
                    ? AssessmentItemType.OverAppointed
                    : AssessmentItemType.Missed;
            
            group.AddAssessmentItem(new AssessmentItem(actualRuntime.DisplayText, runtimeType));
        }

        /// <summary>
        /// True when any answer name equals any passed answer under a current-culture,
        /// case-insensitive comparison; an empty list on either side gives false.
        /// </summary>
        private static bool IsExistsAnswerInList(List<string> answerNames, List<string> passedAnswers)
            => answerNames.Any(answer 
                => passedAnswers.Any(passedAnswer 
                    => string.Equals(answer, passedAnswer, StringComparison.CurrentCultureIgnoreCase)));

        /// <summary>
        /// Categories run in a fixed order, which sets the order of their groups in the report.
        /// </summary>
        private static void CheckStandardTreatments(ActionEvaluation actionEvaluation, PreprocessPayload p)
        {
            CheckAndAddStandardTreatmentResults(actionEvaluation, p, TreatmentType.Rec);
            CheckAndAddStandardTreatmentResults(actionEvaluation, p, TreatmentType.Therapie);
            CheckAndAddStandardTreatmentResults(actionEvaluation, p, TreatmentType.Surgery);
            CheckAndAddStandardTreatmentResults(actionEvaluation, p, TreatmentType.StandardAtc);
        }

        private static void CheckAndAddStandardTreatmentResults(ActionEvaluation actionEvaluation,
            PreprocessPayload p, TreatmentType treatmentType)
        {
            var passedStandardAnswers = p.TreatmentSelectorControllerPassedStandardAnswers;
            
            var listAvailableTypeTreatments = new List<Treatment>();
            var listPresentTypeTreatments = new List<Treatment>();
            if (p.RuntimeData.Treatments.IsSome(out var treatments))
            {
                var correctTreatments = new List<TreatmentRaw>();
                var distractorTreatments = new List<TreatmentRaw>();
            
                // StandardAtc has no case here, and a case whose category option is empty also
                // falls through, so both leave the correct and distractor lists empty.
                switch (treatmentType)
                {
                    case TreatmentType.Rec when treatments.Recommendations.IsSome(out var recommendations):
                        correctTreatments.AddRange(recommendations.Correct);
                        distractorTreatments.AddRange(recommendations.Distractor);
                        break;
                    
                    case TreatmentType.Surgery when treatments.Surgeries.IsSome(out var surgeries):
                        correctTreatments.AddRange(surgeries.Correct);
                        distractorTreatments.AddRange(surgeries.Distractor);
                        break;
                    
                    case TreatmentType.Therapie when treatments.Therapies.IsSome(out var therapies):
                        correctTreatments.AddRange(therapies.Correct);
                        distractorTreatments.AddRange(therapies.Distractor);
                        break;
                }
            
                // Correct raw treatments become the expected list and distractors the candidate
                // over-appointments, both keyed by hash as the Treatment ID.
                listAvailableTypeTreatments.AddRange(correctTreatments.Select(r => new Treatment(r.Hash, r.Name)));
                listPresentTypeTreatments.AddRange(distractorTreatments.Select(r => new Treatment(r.Hash, r.Name)));
            }

            var isTreatmentAtccsExists = p.RuntimeData.Atccs.IsSome(out var extendedTreatmentAtccs);
            // Non-extended Atccs correct items join the expected list only on the StandardAtc
            // pass. This runs even when Treatments is absent, so the StandardAtc group can consist
            // of Atccs items alone.
            if (isTreatmentAtccsExists && !extendedTreatmentAtccs.IsExtendedTreatments 
                                       && treatmentType == TreatmentType.StandardAtc)
            {
                listAvailableTypeTreatments
                    .AddRange(extendedTreatmentAtccs.CorrectItems.Select(i => i.Atccs)
                        .Select(a => new Treatment(a.Hash, a.Name)));
            }
            
            // Only distractors the user actually passed are kept; unpassed distractors never
            // appear in the report.
            var ignoredInstrumentalResearch = listPresentTypeTreatments.Where(d => passedStandardAnswers.Contains(d.ID)).ToList();

            // Any other treatment type falls back to the text for id 0.
            var groupTitle = TextData.Get(treatmentType == TreatmentType.Rec ? 159
                : treatmentType == TreatmentType.Surgery ? 158
                : treatmentType == TreatmentType.Therapie ? 160
                : treatmentType == TreatmentType.StandardAtc ? 157
                : 0);
            var group = new AssessmentGroup($"{groupTitle}:");

            // Every expected treatment is listed, typed Correct when passed and Missed otherwise.
            foreach (var parent in listAvailableTypeTreatments)
            {
                group.AddAssessmentItem(new AssessmentItem(parent.Name,
                    passedStandardAnswers.Contains(parent.ID) ? AssessmentItemType.Correct : AssessmentItemType.Missed));
            }

            // Each passed distractor is shown with a suffix and adds 1 to the evaluation's
            // overappointed count, so two passed distractors add 2.
            foreach (var overappointed in ignoredInstrumentalResearch)
            {
                group.AddAssessmentItem(new AssessmentItem($"{overappointed.Name} - {TextData.Get(216)}", AssessmentItemType.OverAppointed));
                actionEvaluation.AddOverappointed(1);
            }

            // Passed non-extended Atccs distractors are handled like category distractors, matched
            // by their Atccs hash.
            if (treatmentType == TreatmentType.StandardAtc && isTreatmentAtccsExists && !extendedTreatmentAtccs.IsExtendedTreatments)
            {
                foreach (var treatment in extendedTreatmentAtccs.DistractorItems)
                {
                    if (passedStandardAnswers.Contains(treatment.Atccs.Hash))
                    {
                        group.AddAssessmentItem(new AssessmentItem($"{treatment.Atccs?.Name} - {TextData.Get(216)}",
                            AssessmentItemType.OverAppointed));
                        actionEvaluation.AddOverappointed(1);
                    }
                }
            }
            
            // A category with no expected items and no passed distractors adds no group.
            if (group.HasEntries) actionEvaluation.AddAssessmentElement(group);
        }

        private static void CheckExtendedTreatments(ActionEvaluation actionEvaluation, PreprocessPayload p)
        {
            List<ExtendedTreatmentModel> passedExtendedAnswers = new(p.TreatmentSelectorControllerPassedExtendedAnswers);

            var group = new AssessmentGroup($"{TextData.Get(157)}:");

            foreach (var extendedTreatment in passedExtendedAnswers)
            {
                // Unregistered distractors are skipped here; GetExtendedAnswerCodes would also
                // return None for them.
                if (extendedTreatment.IsDistructor && !extendedTreatment.IsRegistered)
                {
                    continue;
                }

                if (!GetExtendedAnswerCodes(extendedTreatment).IsSome(out var type)) 
                    continue;
                
                // Only registered distractors raise the count and get the extra suffix. A
                // registered non-distractor that fails IsCorrectAnswer is shown as OverAppointed
                // without counting.
                var increaseScore = type == AssessmentItemType.OverAppointed && extendedTreatment.IsDistructor;
                if (increaseScore)
                {
                    actionEvaluation.AddOverappointed(1);
                }

                // Missed items show only the name; other items get the description looked up by ID
                // from the runtime data.
                var description = type == AssessmentItemType.Missed
                    ? ""
                    : TreatmentSelectorController.GetExtendedTreatmentDescription(
                        p.RuntimeData, extendedTreatment.ID);

                var additionalInfo = increaseScore ? $" - {TextData.Get(427)}" : "";
                var nameWithDescription = extendedTreatment.Name + description + additionalInfo;
                group.AddAssessmentItem(new AssessmentItem(nameWithDescription, type));
            }

            if (group.HasEntries)
            {
                actionEvaluation.AddAssessmentElement(group);
            }
        }

        /// <summary>
        /// A registered distractor maps to OverAppointed and an unregistered distractor to None. An
        /// unregistered non-distractor maps to Missed, and a registered non-distractor maps to
        /// Correct or OverAppointed by IsCorrectAnswer.
        /// </summary>
        private static Common.Opt<AssessmentItemType> GetExtendedAnswerCodes(
            ExtendedTreatmentModel treatment)
        {
            if (treatment.IsDistructor)
                return treatment.IsRegistered ? AssessmentItemType.OverAppointed : Common.Opt<AssessmentItemType>.None();
            if (!treatment.IsRegistered) return AssessmentItemType.Missed;
            return treatment.IsCorrectAnswer() ? AssessmentItemType.Correct : AssessmentItemType.OverAppointed;
        }
    }
}
