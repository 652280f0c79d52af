using System;
using System.Collections.Generic;
using System.IO;
using Core.ReportViewer.Document;
using Xunit;

namespace Core.Tests
{
    // The printable report: the templates that ship in 027's Resources/HTML_Parts are filled with the
    // section headers, the action rows and the summary bars, and written as one page.
    [Collection(PlayerLoop.Name)]
    public class ReportViewerTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tests-report-" + Path.GetRandomFileName());

        public ReportViewerTests()
        {
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", _root);
            Directory.CreateDirectory(_root);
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

            var page = File.ReadAllText(path);
            Assert.Contains("<p><span class=\"icon icon_Bar4\"></span> Exam 75%</p>", page);
            Assert.Contains("<p><span class=\"icon icon_Bar1\"></span> Talk 29%</p>", page);
            Assert.Contains("<h3>Exam <font color=\"6C757D\">75%</font></h3>", page);
            Assert.Contains("padding-left: 20px; color: #000000\"><span class=\"icon icon_Pass\"></span> 1.2.3. Pulse <span class=\"icon icon_NotInTime\">", page);
            Assert.Contains("padding-left: 0px; color: #000000\"><span class=\"icon icon_None\"></span> Note<br>later <span class=\"icon icon_None\">", page);
            // The blank icons are embedded in the page's style.
            Assert.DoesNotContain("_tag)", page);
        }
    }
}
