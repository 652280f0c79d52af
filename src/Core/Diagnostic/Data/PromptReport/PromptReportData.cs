using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core.ReportViewer.Document;
using static Core.Books.TextData;

namespace Core.Diagnostic.Data.PromptReport
{
    /// <summary>
    /// Collects a finished case's report (scenario, score, vital data, graded sections and the AI
    /// chat) and renders it as the plain-text prompt sent to the language model for the summary.
    /// Rows are added to the header added last; rows added before any header are dropped.
    /// </summary>
    public class PromptReportData
    {
        private readonly Dictionary<string, string> _vitalInfos = new Dictionary<string, string>();
        private readonly List<PromptReportDataHeader> _headers = new List<PromptReportDataHeader>();
        private readonly List<(string question, string answer)> _aiDialog = new List<(string, string)>();
        private string _scenarioName = string.Empty;
        private string _totalScore = string.Empty;

        public void SetScenarioName(string scenarioName) => _scenarioName = scenarioName ?? string.Empty;

        /// <summary>The score without a percent sign; one is appended in the prompt.</summary>
        public void SetTotalScore(string totalScore) => _totalScore = totalScore ?? string.Empty;

        public void AddVitalInfos(Dictionary<string, string> vitalInfos)
        {
            if (vitalInfos == null)
                return;

            foreach (var (name, value) in vitalInfos)
                _vitalInfos[name] = value;
        }

        public void AddAiDialog(List<(string, string)> dialog)
        {
            if (dialog != null)
                _aiDialog.AddRange(dialog);
        }

        public void AddHeader(string text, int grade) => _headers.Add(new PromptReportDataHeader(text, grade));

        public void AddRowDiagnostic(string text, bool notInTime, IconType iconType)
        {
            if (_headers.Count == 0)
                return;

            _headers[_headers.Count - 1].AddRow(text, notInTime, iconType);
        }

        public string GeneratePromptString()
        {
            var sb = new StringBuilder();
            sb.Append("# ").Append(Get(129)).Append(": ").Append(_scenarioName).Append('\n');
            sb.Append("# ").Append(Get(128)).Append(": ").Append(_totalScore).Append("%\n");

            if (_vitalInfos.Any())
            {
                sb.Append("# ").Append(Get(69)).Append(":\n");
                foreach (var (name, value) in _vitalInfos)
                    sb.Append("- ").Append(name).Append(": ").Append(value).Append('\n');
            }

            sb.Append("# ").Append(Get(264)).Append(":\n");
            foreach (var header in _headers)
                sb.Append("## ").Append(header);

            if (_aiDialog.Any())
            {
                sb.Append("# ").Append(Get(680)).Append(":\n");
                foreach (var (question, answer) in _aiDialog)
                {
                    sb.Append(Get(481)).Append(": ").Append(question).Append('\n');
                    sb.Append(Get(482)).Append(": ").Append(answer).Append('\n');
                }
            }

            return sb.ToString();
        }
    }
}
