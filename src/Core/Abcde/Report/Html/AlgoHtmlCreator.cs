/*
 * Builds the HTML report for an algorithm scenario by filling one shared line-based template in
 * place and writing it to disk. CreateAlgo sets text direction, removes the block between the
 * "remove-algo-start" and "remove-algo-end" markers, and fills the header placeholders. It then
 * appends the diagnostic groups, the graded actions and the two question lists, in that order,
 * each inserted just before the "|body|" anchor. The reusable fragment templates are copied before
 * each use, but _r.ReportTemplate itself is mutated, so the header placeholders are consumed after
 * one run.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Abcde.Grading;
using Core.Common;
using Core.ReportViewer.Document;
using UnityEngine;

namespace Core.Abcde.Report.Html
{
    public class AlgoHtmlCreator
    {
        private readonly DocumentCreatorData _data;
        private readonly HtmlAbcdeCreatorResources _r;

        public AlgoHtmlCreator(DocumentCreatorData data, HtmlAbcdeCreatorResources r)
        {
            _data = data;
            _r = r;
        }

        public void CreateAlgo()
        {
            // An RTL report fills "|dir|" with a dir attribute; otherwise the placeholder is
            // replaced with an empty string.
            bool isRtl = SessionData.Get<bool>(SessionData.Key.ReportIsRtl);
            
            HtmlBuilderCommon.Replace(
                _r.ReportTemplate,
                "dir",
                isRtl ? "dir=\"rtl\"" : "");
            
            // The marked block is cut before any body content is appended.
            RemoveNonAlgoLines();
            FillHeader();
            FillDiagnostic();
            FillActions();
            FillQuestions(_data.ScenarioState.ScenarioData.Diagnose, TextData.Get(147));
            FillQuestions(_data.ScenarioState.ScenarioData.Questions, TextData.Get(480));

            // The output path is the stored path with ".html" added, and the mutated template is
            // written one element per line.
            File.WriteAllLines(_data.ReportPathNoFileExtension + ".html", _r.ReportTemplate);
        }

        private void FillHeader()
        {
            var scenario = _data.ScenarioState.Scenario;

            HtmlBuilderCommon.Replace(
                _r.ReportTemplate,
                "title",
                TextData.Get(610));

            HtmlBuilderCommon.Replace(
                _r.ReportTemplate,
                "subtitle",
                ((Case)scenario).name);

            HtmlBuilderCommon.Replace(
                _r.ReportTemplate,
                "info1",
                _data.UserName);

            string stLabel = TextData.Get(136); // ST
            // The invariant culture keeps date and time digits and separators fixed regardless of
            // the device locale.
            string date = _data.ScenarioState.LaunchTime.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            string time = _data.ScenarioState.LaunchTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            string timeLabel = TextData.Get(351); // TIME
            // Elapsed time runs from scenario launch to the moment the report is built, not to the
            // scenario's end.
            string actual = (System.DateTime.Now - _data.ScenarioState.LaunchTime).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
            string info2Line = stLabel + ": " + date + " " + time + " | " + timeLabel + ": " + actual;

            HtmlBuilderCommon.Replace(
                _r.ReportTemplate,
                "info2",
                info2Line);

            string specsHeading = scenario.GetFullLocalizedSpecializationsHeading();
            string info3Line = TextData.GetFullLocalizedTitle(_data.ScenarioState.CaseMode) + " | " + specsHeading;

            HtmlBuilderCommon.Replace(
                _r.ReportTemplate,
                "info3",
                info3Line);

            Core.Books.V2.Patient patient = _data.ScenarioState.DiagnosticData.ScenarioRuntimeData.Patient;

            float bmi = patient.BMI;
            string info4Line = $"{patient.GetInfo()} | {TextData.Get(95)}: {bmi}";

            HtmlBuilderCommon.Replace(
                _r.ReportTemplate,
                "info4",
                info4Line);
        }

        /// <summary>
        /// Only the first "remove-algo-end" line is honoured, and the start index is the last
        /// "remove-algo-start" line seen before it. The range removed is inclusive, so a start at
        /// index 10 and an end at index 14 removes 5 lines. If either marker is missing, an error
        /// is logged and the template is left unchanged.
        /// </summary>
        private void RemoveNonAlgoLines()
        {
            int indexStart = -1;
            int indexEnd = -1;

            for (int i = 0; i < _r.ReportTemplate.Count; i++)
            {
                string line = _r.ReportTemplate[i];
                if (line.Contains("remove-algo-start")) indexStart = i;
                if (line.Contains("remove-algo-end"))
                {
                    indexEnd = i;
                    break;
                }
            }

            if (indexStart == -1 || indexEnd == -1)
            {
                Debug.LogError($"[{nameof(AlgoHtmlCreator)}] " +
                               "Failed to remove non-algo lines from report template");
                return;
            }
            
            _r.ReportTemplate.RemoveRange(indexStart, indexEnd - indexStart + 1);
        }

        private void FillDiagnostic()
        {
            List<ReportDiagnosticGroup> diagnosticGroups = _data.GradingManager.DiagnosticReportDataCooker.Groups;
            // The subtitle template is copied so the shared DetailSubtitleTemplate keeps its
            // placeholder for later sections.
            List<string> subtitle = new List<string>(_r.DetailSubtitleTemplate);
            HtmlBuilderCommon.Replace(subtitle, "detail_subtitle", "ABCDE");
            // The "ABCDE" heading is appended even when there are no diagnostic groups.
            HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", subtitle);

            foreach (var diagnosticGroup in diagnosticGroups)
            {
                List<string> actionTemplate = TemplateBuilderForDiagnosticAlgo.GenerateGroup(diagnosticGroup, _r);
                HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", actionTemplate);
            }
        }

        private void FillActions()
        {
            // Only actions with a grading model are listed, because their name, parameters and
            // time range all come from that model.
            List<ReportUserAction> actions = _data.GradingManager.PhysiologyReportDataCooker.ReportActions
                .Where(ra => ra.GradingModel != null)
                .ToList();

            // With no graded actions, the whole section, heading included, is omitted.
            if (!actions.Any())
            {
                return;
            }

            List<string> subtitle = new List<string>(_r.DetailSubtitleTemplate);
            HtmlBuilderCommon.Replace(subtitle, "detail_subtitle", TextData.Get(290));
            HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", subtitle);

            // Actions are numbered from 1 in list order.
            foreach (var (action, actionIndex) in actions.Select((action, index) => (action, index + 1)))
            {
                List<string> actionTemplate = new List<string>(_r.SimpleActionTemplate);
                // ReplaceAll is used because "color" may appear on several template lines.
                HtmlBuilderCommon.ReplaceAll(actionTemplate, "color", "#000000");
                HtmlBuilderCommon.Replace(actionTemplate, "paragraph", $"{actionIndex}.");
                HtmlBuilderCommon.Replace(actionTemplate, "name", action.GradingModel.Reference.Name);
                HtmlBuilderCommon.Replace(actionTemplate, "percent", "");

                // subIndex is passed by ref so that nested parameters share one running counter.
                // For example, two matchers where the first has one nested matcher number as 1.1,
                // 1.2 (nested) and 1.3, and the time line then takes 1.4.
                int subIndex = 1;
                ShowParameters(actionTemplate,
                    action.GradingModel.Reference,
                    action.GradingModel.Matchers,
                    new(),
                    actionIndex,
                    ref subIndex);

                // The time-range row always comes last and takes the number left in subIndex after
                // all the parameters.
                List<string> parameter = new(_r.SimpleParameterTemplate);
                HtmlBuilderCommon.Replace(parameter, "icon", "");
                HtmlBuilderCommon.Replace(parameter, "paragraph", $"{actionIndex}.{subIndex}.");
                HtmlBuilderCommon.Replace(parameter, "description",
                    TextData.Get(163) + ": " + action.GradingModel.TimeRangePretty());
                HtmlBuilderCommon.Replace(parameter, "correction", "");

                HtmlBuilderCommon.AppendBefore(actionTemplate, "parameters", parameter);
                HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", actionTemplate);
            }
        }

        /// <summary>
        /// Writes one row per matcher, depth first, recursing into SelectedOptionMatchers. path
        /// holds the chain of ancestor matchers, which is used to locate the selection list that
        /// the current matcher belongs to.
        /// </summary>
        private void ShowParameters(List<string> actionTemplate,
            Models.ActionModels.ActionModel model,
            List<Models.Grades.ParameterMatcher> matchers,
            List<Models.Grades.ParameterMatcher> path,
            int index,
            ref int subIndex)
        {
            foreach (var matcher in matchers)
            {
                // The walk starts again from the model's top-level selections for every matcher.
                // At each ancestor it takes the selection with the matching Id and then the option
                // chosen by that ancestor. First throws if any Id along the path is absent.
                var pathSelections = model.Selections;
                foreach (var pathMatcher in path)
                {
                    pathSelections = pathSelections.First(s => s.Id == pathMatcher.Id).Options
                        .First(o => o.Id == pathMatcher.SelectedOptionId).Selections;
                }

                var selection = pathSelections.First(p => p.Id == matcher.Id);
                var selectedOptionName = selection.Options.First(o => o.Id == matcher.SelectedOptionId).Name;

                List<string> parameter = new(_r.SimpleParameterTemplate);
                HtmlBuilderCommon.Replace(parameter, "icon", "");
                // The post-increment gives this row the current number and advances the shared
                // counter for the next row, whether or not the next row is nested.
                HtmlBuilderCommon.Replace(parameter, "paragraph", $"{index}.{subIndex++}.");
                HtmlBuilderCommon.Replace(parameter, "description",
                    selection.Name + ": " + selectedOptionName);
                HtmlBuilderCommon.Replace(parameter, "correction", "");

                HtmlBuilderCommon.AppendBefore(actionTemplate, "parameters", parameter);

                if (matcher.SelectedOptionMatchers != null)
                {
                    // A new list is built so that the extended path is visible only to this branch
                    // and not to the sibling matchers that follow.
                    var newPath = new List<Models.Grades.ParameterMatcher>(path) { matcher };
                    ShowParameters(actionTemplate, model, matcher.SelectedOptionMatchers, newPath,
                        index, ref subIndex);
                }
            }
        }

        /// <summary>
        /// Adds a headed section for one question collection. Each question is shown as a numbered
        /// entry with a single sub-row holding its first correct answer. An empty collection adds
        /// nothing, and numbering restarts at 1 for each call.
        /// </summary>
        private void FillQuestions(IReadOnlyCollection<Models.Questions.QuestionModel> questions, string subtitle)
        {
            if (!questions.Any())
            {
                return;
            }

            List<string> subtitleTemplate = new List<string>(_r.DetailSubtitleTemplate);
            HtmlBuilderCommon.Replace(subtitleTemplate, "detail_subtitle", subtitle);
            HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", subtitleTemplate);

            foreach (var (question, actionIndex) in questions.Select((question, index) => (question, index + 1)))
            {
                List<string> actionTemplate = new List<string>(_r.SimpleActionTemplate);
                HtmlBuilderCommon.ReplaceAll(actionTemplate, "color", "#000000");
                HtmlBuilderCommon.Replace(actionTemplate, "paragraph", $"{actionIndex}.");
                HtmlBuilderCommon.Replace(actionTemplate, "name", question.Title);
                HtmlBuilderCommon.Replace(actionTemplate, "percent", "");

                // First throws if no answer is marked correct; when several are, only the first is
                // shown.
                var answer = question.Answers.First(a => a.Correct);

                List<string> parameter = new List<string>(_r.SimpleParameterTemplate);
                HtmlBuilderCommon.Replace(parameter, "paragraph", $"{actionIndex}.1.");
                HtmlBuilderCommon.Replace(parameter, "icon", "");
                HtmlBuilderCommon.Replace(parameter, "description", answer.Title);
                HtmlBuilderCommon.Replace(parameter, "correction", "");

                HtmlBuilderCommon.AppendBefore(actionTemplate, "parameters", parameter);
                HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", actionTemplate);
            }
        }
    }
}
