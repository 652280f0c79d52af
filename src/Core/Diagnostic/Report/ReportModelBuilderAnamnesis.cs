/*
 * Adds one assessment item for each answer two levels under an anamnesis checkup, marking it
 * completed when its id is among the passed answers. Id "945" uses the life-anamnesis answers, and
 * any other id uses the disease-anamnesis answers. If the checkup is missing from the runtime
 * data, nothing is added.
 */
using System.Linq;
using Core.Diagnostic.Data.Report;

namespace Core.Diagnostic.Report
{
    public static class ReportModelBuilderAnamnesis
    {
        public static void AddAssessmentItems(
            ActionEvaluation actionEvaluation,
            PreprocessPayload pp,
            string mainCheckUpId
            )
        {
            var passedAnswers =
                mainCheckUpId == "945"
                    ? pp.AnamnesisLifeSelectorControllerPassedAnswers
                    : pp.AnamnesisDiseaseSelectorControllerPassedAnswers;

            if (!pp.RuntimeData.CheckUpsById.TryGetValue(mainCheckUpId, out var mainCheckUp))
            {
                return;
            }

            // Answers sit under questions, so the question level is flattened and only its
            // children become items.
            foreach (var checkUp in mainCheckUp.Children.SelectMany(question => question.Children))
            {
                actionEvaluation.AddAssessmentElement(
                    new AssessmentItem(
                        checkUp.Name,
                        passedAnswers.Contains(checkUp.Id)
                            ? AssessmentItemType.Completed
                            : AssessmentItemType.Mistaken
                    )
                );
            }
        }
    }
}
