using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.ReportViewer.Document;
using Xunit;

namespace Core.Tests
{
    // The printable report: the templates under Resources/HTML_Parts are filled with the section
    // headers, the action rows and the summary bars, and written as one page.
    [Collection(PlayerLoop.Name)]
    public class ReportViewerTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tests-report-" + Path.GetRandomFileName());

        private static readonly Dictionary<string, string> Templates = new Dictionary<string, string>
        {
            ["01_MAIN_PAGE"] = "<html |dir|>\nPAST_HERE\n</html>",
            ["RowHeader"] = "<h2 color=6C757D>|rowTitle| 100%</h2>",
            ["RowText"] = "<p pad=|padding| icon=|icon| late=|icon_NotInTime|>|subrow|</p>",
            ["RowLine"] = "<hr>",
            ["05_2_RowHeader_Summary"] = "<s>|rowTitle| |%| |icon_bar|</s>",
        };

        private static readonly string[] Blank =
        {
            "02_StaticRow_MainTitle", "03_StaticRow_CurrentUser_1", "03_StaticRow_CurrentUser_2",
            "03_StaticRow_CurrentUser_3", "04_StaticRow_TotalScore", "05_1_StaticRow_Title", "06_StaticRow_Title2",
            "07_StaticRow_Action", "AiSummary", "AiDebriefingMain", "AiDebriefingLine", "CycleInfo", "LivePalpInfo",
            "LivePalpCombined",
        };

        public ReportViewerTests()
        {
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", _root);
            var parts = Directory.CreateDirectory(Path.Combine(_root, "Resources", "HTML_Parts")).FullName;
            foreach (var (name, text) in Templates)
                File.WriteAllText(Path.Combine(parts, name + ".txt"), text);
            foreach (var name in Blank)
                File.WriteAllText(Path.Combine(parts, name + ".txt"), "");
        }

        public void Dispose() => Directory.Delete(_root, true);

        // Nested numbering indents a row; a row without an icon never shows the late mark; the
        // summary bar follows the grade band.
        [Fact]
        public void RowsAreFilledByTheirRules()
        {
            var creator = new HtmlCreator(new HtmlCreatorResources().GetCopy());
            creator.GenerateRowsSummary(new List<DocumentRowSummary>
            {
                new DocumentRowSummary { title1 = "Exam", gradeText2 = "75%", grade5 = 75 },
                new DocumentRowSummary { title1 = "Talk", gradeText2 = "29%", grade5 = 29 },
            });
            creator.GenerateRowsDetailedReport(new List<IDocumentRow>
            {
                new DocumentRowHeader { Title = "Exam", GradeText = "75%" },
                new DocumentRowText { Description = "1.2.3. Pulse", IconType = IconType.Pass, NotInTime = true },
                new DocumentRowText { Description = "Note\nlater", IconType = IconType.None, NotInTime = true },
            });
            var path = Path.Combine(_root, "report.html");
            creator.Finish(path);

            var page = File.ReadAllLines(path).Where(l => l.Length > 0).ToArray();
            Assert.Equal(new[]
            {
                "<html >",
                "<s>Exam 75% icon_Bar4</s>",
                "<s>Talk 29% icon_Bar1</s>",
                "<hr>",
                "<h2 color=6C757D>Exam 75%</h2>",
                "<p pad=20 icon=icon_Pass late=icon_NotInTime>1.2.3. Pulse</p>",
                "<p pad=|padding| icon=icon_None late=icon_None>Note<br>later</p>",
                "</html>",
            }, page);
        }
    }
}
