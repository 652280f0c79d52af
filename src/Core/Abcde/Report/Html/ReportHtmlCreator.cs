/*
 * Builds the HTML assessment report by filling one shared line template, _r.ReportTemplate, and
 * writing it to disk. CreateReport fills the header, the optional AI summary, the ABCDE diagnostic
 * groups, the three action sections and the two question sections, then saves the result. Each
 * section copies a small template, fills its keys, and passes it to AppendBefore with the "body"
 * key, so the order of the Fill calls sets the order of the sections. The complete and diagnostic
 * rows come from the static TemplateBuilderForComplete and TemplateBuilderForDiagnostic helpers.
 * Because ReportTemplate is edited in place, the same resources object holds the filled report
 * once CreateReport returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Core.Abcde.Grading;
using Core.Books;
using Core.Common;
using Core.ReportViewer.Document;
using UnityEngine;

namespace Core.Abcde.Report.Html
{
    public class ReportHtmlCreator
    {
        /// <summary>
        /// Source of the scenario state, grading manager, user name, AI summary, screenshot pairs
        /// and output path read while the report is built.
        /// </summary>
        private readonly DocumentCreatorData _data;
        /// <summary>
        /// Line templates: ReportTemplate is edited in place by every step, while the smaller
        /// section templates are always copied first so each item starts from clean lines.
        /// </summary>
        private readonly HtmlAbcdeCreatorResources _r;

        public ReportHtmlCreator(DocumentCreatorData data, HtmlAbcdeCreatorResources r)
        {
            _data = data;
            _r = r;
        }

        public  void CreateReport()
        {
            // The direction attribute is empty for left-to-right sessions, so the "dir" key still
            // gets replaced even when no attribute is wanted.
            string dir = SessionData.Get<bool>(SessionData.Key.isRTL, false) ? "dir=\"rtl\"" : "";
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "dir", dir);
            // The header runs first because it fills the fixed keys, and the later steps only add
            // blocks through "body" and "ai_summary".
            FillHeaderReport();
            FillAiSummary();
            FillDiagnostic();
            FillCompleteActions();
            FillIncompleteActions();
            FillUnnecessaryActions();
            // The same routine runs twice, first for the diagnosis questions and then for the
            // general questions, each under its own subtitle. A list with no questions adds
            // nothing.
            FillQuestions(_data.ScenarioState.ScenarioData.Diagnose, TextData.Get(147));
            FillQuestions(_data.ScenarioState.ScenarioData.Questions, TextData.Get(480));

            // The report path is stored without an extension, so ".html" is added here.
            // WriteAllLines replaces any existing file at that path.
            File.WriteAllLines($"{_data.ReportPathNoFileExtension}.html", _r.ReportTemplate);   
        }
        
        private void FillAiSummary()
        {
            // The summary block is added only when the option holds text. With no summary, no
            // header and no text appear.
            if (_data.AiSummary.IsSome(out string summaryText))
            {
                List<string> ai_summary_part = new List<string>(_r.AiSummaryTemplate);
                HtmlBuilderCommon.Replace(ai_summary_part, "HEADER", TextData.Get(693));
                summaryText = summaryText.Replace("\n", "<br>"); // Replace newlines with <br> for HTML
                HtmlBuilderCommon.Replace(ai_summary_part, "TEXT", summaryText);
                HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "ai_summary", ai_summary_part);
            }
            
            // Runs in both cases and clears the "ai_summary" key, so the key text never reaches
            // the output even after the filled block was put before it.
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "ai_summary", string.Empty);
        }

        private void FillUnnecessaryActions()
        {
                        // Unnecessary actions are those with a snapshot that are not gradable.
                        // Together with the complete filter (snapshot and gradable) and the
                        // incomplete filter (no snapshot), every report action falls into exactly
                        // one of the three sections.
                        List<ReportUserAction> unnecessaryActions = _data.GradingManager.PhysiologyReportDataCooker.ReportActions.Where(ra => ra.ActionSnapshot != null && !ra.Gradable).ToList();
                        if (!unnecessaryActions.Any())
                        {
                            return;
                        }
            
                        List<string> title = new List<string>(_r.DetailSubtitleTemplate);
                        HtmlBuilderCommon.Replace(title, "detail_subtitle", TextData.Get(529));
                        HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", title);
            
                        // Select pairs each action with a 1-based number, so the first row is
                        // shown as "1.".
                        foreach ((ReportUserAction action, int index) in unnecessaryActions.Select((action, index) => (action, index+1)))
                        {
                            List<string> template = TemplateBuilderForUnnecessary.GenerateUnnecessaryAction(index, action, _r);
                            HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", template);
                        }
        }
        private void FillHeaderReport()
        {
            //Base
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "title", TextData.Get(289));
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "subtitle", ((Case)_data.ScenarioState.Scenario).name);

            //Action 1
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "info1", _data.UserName);

            //Action 2
            string title = TextData.Get(136);
            string date = _data.ScenarioState.LaunchTime.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            string hour = _data.ScenarioState.LaunchTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            string runtimeLabel = TextData.Get(351);

            // Elapsed time is measured against the current clock when the report is built. For 1 h
            // 2 min 3 s the format "hh\:mm\:ss" gives "01:02:03".
            var elapsedTime = DateTime.Now - _data.ScenarioState.LaunchTime;
            string elapsedTimeFormatted = elapsedTime.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
            
            string fullActionLabel = $"{title}: {date} {hour} | {runtimeLabel}: {elapsedTimeFormatted}";
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "info2", fullActionLabel);
            
            //Action 3
            string scenarioTags = _data.ScenarioState.Scenario.GetFullLocalizedSpecializationsHeading();
            string caseMode = TextData.GetFullLocalizedTitle(_data.ScenarioState.CaseMode);

            string fullCaseMode = $"{caseMode} | {scenarioTags}";
            
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "info3", fullCaseMode);

            //Action 4
            Books.V2.Patient currentPatient = _data.ScenarioState.DiagnosticData.ScenarioRuntimeData.Patient;
            float bmi = currentPatient.BMI;
            string sex = currentPatient.GetInfo();
            string fullPatient = $"{sex} | {TextData.Get(95)}: {bmi}";
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "info4", fullPatient);

            //Percentage
            double percentage = _data.GradingManager.CalculateTotalPercent() * 100;
            // CalculateTotalPercent returns a fraction that was scaled to 0–100 above. The star
            // value is five times that, so 80% gives "400", written in invariant culture so it
            // always uses a dot as decimal separator.
            string star = (5 * percentage).ToString(CultureInfo.InvariantCulture);
            // The same colour goes into every COLOR_TAG_CIRCLEM occurrence, so all parts of the
            // score circle match.
            string circleColor = GetHexColorFromPercentage(percentage);
            HtmlBuilderCommon.ReplaceAll(_r.ReportTemplate, "COLOR_TAG_CIRCLEM", circleColor);
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "PERCENTAGE_TAG", star);
            // The cast cuts off the fraction rather than rounding, so 87.9 is shown as 87.
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "%", ((int) percentage).ToString());
            
            //Actions
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "action1", TextData.Get(126));
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "action2", TextData.Get(283));
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "action3", TextData.Get(131));
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "action4", TextData.Get(132));
            
            //Score
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "score1", _data.GradingManager.CalculateCompleteActions().ToString());
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "score2", _data.GradingManager.CalculateErrorActions().ToString());
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "score3", _data.GradingManager.CalculateIncompleteActions().ToString());
            HtmlBuilderCommon.Replace(_r.ReportTemplate, "score4", _data.GradingManager.CalculateNotInTimeActions().ToString());

            HtmlBuilderCommon.Replace(_r.ReportTemplate, "detail_title", TextData.Get(264));
        }
        
        /// <summary>
        /// Maps 0–100 onto a red–yellow–green ramp. Red stays full up to 50 and then falls, and
        /// green rises to full at 50. For 25, normalized is 0.25, so red is 2 × 0.75 = 1.5, clamped
        /// to 1, and green is 0.5. For 50 both are 1, which gives yellow.
        /// </summary>
        private static string GetHexColorFromPercentage(double percentage)
        {
            float normalized = (float)(percentage / 100.0f);

            float red = Mathf.Clamp(2.0f * (1.0f - normalized), 0.0f, 1.0f);
            float green = Mathf.Clamp(2.0f * (normalized), 0.0f, 1.0f);

            // No blue for red to green transition
            return ColorUtility.ToHtmlStringRGB(new Color(red, green, 0.0f));
        }
        
        private void FillDiagnostic()
        {
            // Unlike the action sections, the "ABCDE" subtitle is added even when there are no
            // groups.
            List<ReportDiagnosticGroup> groups = _data.GradingManager.DiagnosticReportDataCooker.Groups;
            List<string> title = new List<string>(_r.DetailSubtitleTemplate);
            HtmlBuilderCommon.Replace(title, "detail_subtitle", "ABCDE");
            HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", title);

            foreach (ReportDiagnosticGroup group in groups)
            {
                List<string> template = TemplateBuilderForDiagnostic.GenerateGroup(group, _r, _data.ScenarioState);
                HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", template);
            }
        }

        private void FillCompleteActions()
        {
             // Complete actions have a snapshot and are gradable. The screenshot list is indexed
             // by each action's position in this filtered list.
             List<ReportUserAction> completeActions = _data.GradingManager.PhysiologyReportDataCooker.ReportActions.Where(ra => ra.ActionSnapshot != null && ra.Gradable).ToList();
             if (!completeActions.Any())
             {
                 return;
             }

             List<string> title = new List<string>(_r.DetailSubtitleTemplate);
             HtmlBuilderCommon.Replace(title, "detail_subtitle", TextData.Get(290));
             HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", title);

             foreach ((ReportUserAction action, int index) in completeActions.Select((action, index) => (action, index+1)))
             {
                 List<string> template = TemplateBuilderForComplete.GenerateCompleteAction(index, action, _data.ImageBytes , _r);
                 HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", template);
             }
        }

        private void FillIncompleteActions()
        {
            // Actions without a snapshot were never performed, so they form the incomplete
            // section.
            List<ReportUserAction> incompleteActions = _data.GradingManager.PhysiologyReportDataCooker.ReportActions
                .Where(ra => ra.ActionSnapshot == null).ToList();
            if (!incompleteActions.Any())
            {
                return;
            }

            List<string> title = new List<string>(_r.DetailSubtitleTemplate);
            HtmlBuilderCommon.Replace(title, "detail_subtitle", TextData.Get(479));
            HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", title);

            foreach ((ReportUserAction action, int index) in incompleteActions.Select((action, index) => (action, index+1)))
            {
                List<string> template = TemplateBuilderForIncomplete.GenerateIncompleteAction(index, action, _r);
                HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", template);
            }
        }

        private void FillQuestions(IReadOnlyCollection<Models.Questions.QuestionModel> questions, string subtitle)
        {
            // With no questions, neither a subtitle nor any rows are added.
            if (!questions.Any())
            {
                return;
            }

            List<string> title = new List<string>(_r.DetailSubtitleTemplate);
            HtmlBuilderCommon.Replace(title, "detail_subtitle", subtitle);
            HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", title);

            foreach ((Models.Questions.QuestionModel question, int index) in questions.Select((question, index) => (question, index + 1)))
            {
                List<string> action = new List<string>(_r.SimpleActionTemplate);
                // Question rows always use black, no matter whether the answer was right.
                HtmlBuilderCommon.ReplaceAll(action, "color", "#000000");
                HtmlBuilderCommon.Replace(action, "paragraph", $"{index}.");
                HtmlBuilderCommon.Replace(action, "name", question.Title);
                HtmlBuilderCommon.Replace(action, "percent", "");

                // Only the first selected answer is used. If none is selected, the question counts
                // as skipped.
                Core.Physiology.Internal.Models.Questions.AnswerModel selectedAnswer = question.Answers.FirstOrDefault(a => a.Selected);
                string icon = "icon_Pass";
                string correction = string.Empty;
                string description;
                if (selectedAnswer != null)
                {
                    description = $"{selectedAnswer.Title}. {selectedAnswer.Description}";
                    // A selected but wrong answer shows the error icon, and unlike a skipped
                    // question it gets no correction line.
                    if (!selectedAnswer.Correct)
                        icon = "icon_Error";
                }
                else
                {
                    // For a skipped question the description is a fixed text, and the correct
                    // answer is shown as the correction.
                    description = $"{TextData.Get(478)}. ";
                    icon = "icon_Skipped";
                    // First throws InvalidOperationException when no answer is marked Correct, so
                    // an unanswered question needs at least one correct answer.
                    Core.Physiology.Internal.Models.Questions.AnswerModel correctAnswer = question.Answers.First(a => a.Correct);
                    correction = $"{TextData.Get(477)}: {correctAnswer.Title}";
                }

                List<string> parameter = new List<string>(_r.SimpleParameterTemplate);
                HtmlBuilderCommon.Replace(parameter, "paragraph", $"{index}.1.");
                HtmlBuilderCommon.Replace(parameter, "icon", icon);
                HtmlBuilderCommon.Replace(parameter, "description", description);
                HtmlBuilderCommon.Replace(parameter, "correction", correction);

                // Each question has exactly one parameter row, numbered "n.1.", placed into the
                // question block before that block is added to the report.
                HtmlBuilderCommon.AppendBefore(action,"parameters", parameter);
                HtmlBuilderCommon.AppendBefore(_r.ReportTemplate, "body", action);
            }
        }
    }
}
