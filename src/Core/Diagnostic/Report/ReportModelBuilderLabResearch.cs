/*
 * Builds the lab-research part of an action's assessment report. AddAssessmentItems tags the
 * evaluation and walks two levels of the first trigger's check-up tree, passing each lab to
 * CheckLabResearch. That method compares the lab with the user's passed lab answers and with the
 * case's default check-ups. It then adds nothing, a single item, or a group whose rows
 * ProcessSelectLabCheckUp builds. Rows are graded Correct when the user selected the research,
 * otherwise MissedEntry.
 */
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Diagnostic.Data.Report;
using Core.Common;

namespace Core.Diagnostic.Report
{
    public static class ReportModelBuilderLabResearch
    {
        /// <summary>
        /// Added to every evaluation passed to AddAssessmentItems, even when no researches are
        /// found.
        /// </summary>
        private const string FEATURE_LAB_ATTRIBUTE = "lab";

        public static void AddAssessmentItems(ActionEvaluation actionEvaluation, PreprocessPayload p,
            Data.CheckTable.TrackedCheckTableAction trackedCheckTableAction)
        {
            actionEvaluation.AddAttribute(FEATURE_LAB_ATTRIBUTE);

            // Only the first trigger is read. With no triggers or a null CheckUpTrigger, the
            // null-conditional chain yields null and the method returns after adding the
            // attribute.
            var labSelectTrigger = trackedCheckTableAction.Triggers.FirstOrDefault()?.CheckUpTrigger;
            var selectedLabResearches = labSelectTrigger?.Children;
            if (selectedLabResearches == null) return;

            // The outer level only groups labs and gets no item of its own; every grandchild is
            // checked.
            foreach (var labResearch in selectedLabResearches)
                foreach (var lab in labResearch.Children)
                    CheckLabResearch(actionEvaluation, p, lab);
        }

        private static void CheckLabResearch(ActionEvaluation actionEvaluation, PreprocessPayload p,
            CheckUpRef research)
        {
            var selectedLabChildren = p.LabSelectorControllerPassedAnswers;
            var researchSelectedByUser = selectedLabChildren.Contains(research.Id);
            var researchDefaultByCase =
                p.RuntimeData.CaseOptionsCheckUps.Contains(research.Id);

            // A case-default check-up is never reported as missed. It is skipped, or it becomes
            // one Overappointed item with an overappointed count of 1 when the user also selected
            // it.
            if (researchDefaultByCase)
            {
                if (researchSelectedByUser)
                {
                    actionEvaluation.AddAssessmentElement(new AssessmentItem(
                        $"{research.Name} - {TextData.Get(427)}",
                        AssessmentItemType.Overappointed
                    ));
                    actionEvaluation.AddOverappointed(1);
                }
                return;
            }

            // Get distractors which were selected and render them as selected
            var researchChildrenDistractorsSelected = p.AllCheckUpsById[research.Id].Children
                .Where(g => g.IsDefault)
                .Where(g => research.Children.All(c => c.Id != g.Id))
                .ToList();
            // The distractors are default children of the full catalogue entry that are absent
            // from this research's own children. For example, catalogue children A, B and C with B
            // and C default, and research children A and B, give [C].
            bool hasResearchChildren = research.Children.Any();
            bool hasResearchDistractorsSelected = researchChildrenDistractorsSelected.Any();
            // With neither children nor distractors, the research is a single row: Correct if
            // selected, else MissedEntry.
            if (!hasResearchChildren && !hasResearchDistractorsSelected)
            {
                actionEvaluation.AddAssessmentElement(new AssessmentItem(
                    $"{research.Name} - {TextData.Get(428)}",
                    researchSelectedByUser ? AssessmentItemType.Correct : AssessmentItemType.MissedEntry
                ));
                return;
            }

            // The group header is added before its rows are filled in.
            var labResearchGroup = new AssessmentGroup($"{research.Name}:");
            actionEvaluation.AddAssessmentElement(labResearchGroup);

            // Gender id 1 is passed down as the female flag that selects the reference norm.
            var patientHasFemaleSex = p.RuntimeData.Patient.AgePeriod.Gender.Id == 1;
            // Own children come first, then distractors. Both are graded by the research's
            // selected flag.
            foreach (var labCheckUp in research.Children.Concat(researchChildrenDistractorsSelected))
                ProcessSelectLabCheckUp(labResearchGroup, researchSelectedByUser, labCheckUp, patientHasFemaleSex);
        }

        private static void ProcessSelectLabCheckUp(AssessmentGroup researchGroup, bool researchSelectedByUser,
            CheckUpRef labCheckUp, bool patientIsFemale)
        {
            // A check-up with children shows its first child's UnitData, or "-" when that has
            // none. Other check-ups show their reference norm instead.
            bool isRewardCheckup = labCheckUp.Children.Any();
            if (isRewardCheckup)
            {
                var result = labCheckUp.Children.First().UnitData.IsSome(out var unitData) ? unitData.ToString() : "-";
                researchGroup.AddAssessmentItem(new AssessmentItem(
                    labCheckUp.Name + ": " + result,
                    researchSelectedByUser ? AssessmentItemType.Correct : AssessmentItemType.MissedEntry
                ));
                return;
            }
            // The norm and unit are joined by one space only when the unit is non-blank. For
            // example, "3-5" and "g" give "3-5 g", and a blank norm and unit give "-".
            var labRefNormal = labCheckUp.UnitDataReference.GetReferenceNorm(patientIsFemale);
            string refUnitName = labCheckUp.UnitDataReference.GetReferenceUnitName();
            if (!string.IsNullOrWhiteSpace(refUnitName))
            {
                refUnitName = " " + refUnitName;
            }
            var labResultFormatted = labRefNormal + refUnitName;
            if (string.IsNullOrWhiteSpace(labResultFormatted))
                labResultFormatted = "-";

            researchGroup.AddAssessmentItem(new AssessmentItem(
                labCheckUp.Name + ": " + labResultFormatted,
                researchSelectedByUser ? AssessmentItemType.Correct : AssessmentItemType.MissedEntry
            ));
        }
    }
}
