using Core.Books.V2.Source;
using Core.Communication.Report;
using Core.Diagnostic.Data.CheckTable;
using Core.Diagnostic.Data.Report;
using Newtonsoft.Json;
using Xunit;

namespace Core.Tests
{
    // A report section scores the mean of its actions: correct items over expected items plus
    // over-orders, halved when an ordered action was done out of turn; each action adds its score
    // weighted by its grade to the total.
    public class ReportScoreTests
    {
        private static ActionEvaluation Evaluation(int grade, bool doneInOrder, params AssessmentItemType[] items)
        {
            var action = JsonConvert.DeserializeObject<CheckTableAction>($@"{{""name"":""a"",""level"":1,""grade"":{grade}}}");
            var tracked = JsonConvert.DeserializeObject<TrackedCheckTableAction>(
                $@"{{""ID"":""a"",""IsDoneInOrder"":{(doneInOrder ? "true" : "false")},""Triggers"":[{{""ID"":""t"",""IsDone"":true,""IsCorrect"":true}}]}}");
            var evaluation = new ActionEvaluation(action, tracked, 1, 1);
            foreach (var type in items)
                evaluation.AddAssessmentElement(new AssessmentItem("item", type));
            return evaluation;
        }

        [Fact]
        public void CorrectMissedLateAndOverOrderedActionsMakeTheSectionScore()
        {
            var section = new ReportSection("Exam", 1);
            section.AddActionEvaluation(Evaluation(50, true, AssessmentItemType.Correct, AssessmentItemType.Correct,
                AssessmentItemType.Correct, AssessmentItemType.Missed));
            section.AddActionEvaluation(Evaluation(30, false, AssessmentItemType.Correct, AssessmentItemType.Correct));
            var overOrdered = section.AddActionEvaluation(Evaluation(20, true, AssessmentItemType.Correct, AssessmentItemType.Overappointed));
            overOrdered.AddOverappointed();

            ReportModelScoreHelper.SetReportSectionScore(section);

            // (75 + 100/2 + 50) / 3, and 75*0.5 + 50*0.3 + 50*0.2.
            Assert.Equal(58, section.Score);
            Assert.Equal(62.5f, section.TotalFractionScore, 3);
        }
    }
}
