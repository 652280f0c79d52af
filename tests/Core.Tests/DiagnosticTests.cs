using System.Collections.Generic;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.Data.CheckTable;
using Core.Diagnostic.Data.PromptReport;
using Core.ReportViewer.Document;
using Newtonsoft.Json;
using Xunit;

namespace Core.Tests
{
    // What a diagnostic case's report says about each checked action: the report name of a
    // finding, and the status lines of the prompt report sent for the summary.
    [Collection(PlayerLoop.Name)]
    public class DiagnosticTests
    {
        private static readonly List<AgePeriodRaw> AgePeriods =
            JsonConvert.DeserializeObject<List<AgePeriodRaw>>(@"[{""id"":1,""name"":""A""},{""id"":2,""name"":""AB""}]");

        private static CheckUpRef Finding(int id, string name, string details = null) =>
            new CheckUpRef(id, name, Opt<string>.None(), Opt<CheckUpStateRef>.None(), false, false,
                Opt<MediaFileRef>.None(), new List<string>(), details == null ? Opt<string>.None() : Opt<string>.Some(details),
                Opt<string>.None(), Opt<string>.None(), Opt<UnitDataReference>.None(), Opt<UnitData>.None());

        // Physical-exam findings name their children (or else their details) with vital-sign tags
        // and age-period marks removed; other findings keep their name as it is.
        [Fact]
        public void ReportNameOfAFindingFollowsItsExamination()
        {
            var withChildren = Finding(501, "Abdomen");
            withChildren.AddChild(Finding(502, "Liver #AB"));
            withChildren.AddChild(Finding(503, "Spleen"));
            withChildren.SetRootAndLevelRecursive(Config.PalpationParentId);
            var withDetails = Finding(504, "Pulse", "<pulse translate=\"no\">88 #A");
            withDetails.SetRootAndLevelRecursive(Config.AuscultationParentId);
            var history = Finding(505, "Pain #A", "since morning");
            history.SetRootAndLevelRecursive("2732");

            Assert.Equal("Abdomen: Liver , Spleen", new Trigger(withChildren).GetReportActionName(AgePeriods));
            Assert.Equal("Pulse: 88 ", new Trigger(withDetails).GetReportActionName(AgePeriods));
            Assert.Equal("Pain #A", new Trigger(history).GetReportActionName(AgePeriods));
            Assert.Equal("", new Trigger("7").GetReportActionName(AgePeriods));
        }

        // Each row carries its status; the out-of-order note goes to done rows performed late and
        // to every checklist item, never to a wrong or missed one.
        [Fact]
        public void PromptReportRowsCarryStatusAndOutOfOrderNote()
        {
            TextData.Set(new Dictionary<string, string>
            {
                ["132"] = "out of order", ["477"] = "done", ["525"] = "not done", ["509"] = "incorrect",
            });
            try
            {
                var header = new PromptReportDataHeader("Exam", 40);
                header.AddRow("Pulse", true, IconType.DoneIcon);
                header.AddRow("Pressure", true, IconType.WrongIcon);
                header.AddRow("Weight", true, IconType.NotDoneIcon);
                header.AddRow("Hands", false, IconType.ChecklistItem);
                header.UpdateGrade(75);

                Assert.Equal(
                    "Exam (75%)\nPulse (done) (out of order)\nPressure (incorrect)\nWeight (not done)\nHands (done) (out of order)\n",
                    header.ToString());
            }
            finally
            {
                TextData.Reset();
            }
        }
    }
}
