/*
 * Assembles a text report of one graded ABCDE scenario from data pushed in by the caller, then
 * exposes it through PromptString. The expected sequence is Clear, then the setters, then
 * PreparePromptString, and only then reading PromptString. Scalar setters overwrite their value,
 * but list setters append, so skipping Clear carries items over from the previous report.
 * PreparePromptString writes header lines prefixed with "#", then the diagnostic groups, then one
 * "##" section for each non-empty action or question list. Each section numbers its entries with
 * dot-joined indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Grading;
using Core.Abcde.Models.Questions;
using Core.Books;
using Core.Common;
using Core.Physiology.Internal.Report;
using UnityEngine;

namespace Core.Abcde.Report
{
    public class AbcdePromptReportData
    {
        /// <summary>
        /// Holds the result of the last PreparePromptString call; changing the inputs afterwards
        /// does not update it until PreparePromptString runs again.
        /// </summary>
        public string PromptString { get; private set; } = string.Empty;

        private string _scenarioName = string.Empty;
        private string _score = string.Empty;
        private string _patientInfo = string.Empty;

        /// <summary>
        /// The list fields below are filled by the setters and read only by PreparePromptString and
        /// its encoders.
        /// </summary>
        private readonly List<ReportDiagnosticGroup> _reportDiagnosticGroups = new();

        private readonly List<ReportUserAction> _completeActions = new();
        private readonly List<ReportUserAction> _incompleteActions = new();
        private readonly List<ReportUserAction> _unnecessaryActions = new();

        private readonly List<QuestionModel> _diagnose = new();
        private readonly List<QuestionModel> _questions = new();

        /// <summary>
        /// Resets the text fields and empties every list so the next report starts from nothing;
        /// needed because the list setters append.
        /// </summary>
        public void Clear()
        {
            PromptString = string.Empty;

            _scenarioName = string.Empty;
            _score = string.Empty;
            _patientInfo = string.Empty;

            _reportDiagnosticGroups.Clear();

            _completeActions.Clear();
            _incompleteActions.Clear();
            _unnecessaryActions.Clear();

            _diagnose.Clear();
            _questions.Clear();
        }

        public void SetScenarioName(string scenarioName) => _scenarioName = scenarioName;
        public void SetScore(string score) => _score = score;
        public void SetPatientInfo(string patientInfo) => _patientInfo = patientInfo;

        /// <summary>
        /// Appends rather than replaces, so calling it twice without Clear lists the groups twice.
        /// </summary>
        public void SetReportDiagnosticGroup(List<ReportDiagnosticGroup> reportDiagnosticGroups) => _reportDiagnosticGroups.AddRange(reportDiagnosticGroups);

        public void SetPhysiologyActions(
            List<ReportUserAction> completeActions,
            List<ReportUserAction> incompleteActions,
            List<ReportUserAction> unnecessaryActions)
        {
            _completeActions.AddRange(completeActions);
            _incompleteActions.AddRange(incompleteActions);
            _unnecessaryActions.AddRange(unnecessaryActions);
        }

        public void SetQuestions(List<QuestionModel> diagnose, List<QuestionModel> questions)
        {
            _diagnose.AddRange(diagnose);
            _questions.AddRange(questions);
        }

        /// <summary>
        /// Reads only the stored fields plus scenarioState, which is used to resolve tags in
        /// end-item names.
        /// </summary>
        public void PreparePromptString(ScenarioState scenarioState)
        {
            var promptString = string.Empty;

            promptString += "# " + TextData.Get(129) + ": " + _scenarioName + "\n";
            // The percent sign is added here, so _score is expected to hold just the number.
            promptString += "# " + TextData.Get(128) + ": " + _score + "%\n";
            promptString += "# " + TextData.Get(69) + ": " + _patientInfo + "\n";
            promptString += "# " + TextData.Get(264) + ":\n";

            promptString += "## ABCDE:\n";

            // Diagnostic groups are written unconditionally, while the sections below are skipped
            // when their list is empty, so no empty heading is produced.
            promptString += EncodeReportDiagnosticGroups(scenarioState);

            if (_completeActions.Any())
                promptString += EncodeCompleteActions();

            if (_incompleteActions.Any())
                promptString += EncodeIncompleteActions();

            if (_unnecessaryActions.Any())
                promptString += EncodeUnnecessaryActions();

            if (_diagnose.Any())
                promptString += EncodeQuestions(147, _diagnose);

            if (_questions.Any())
                promptString += EncodeQuestions(480, _questions);

            PromptString = promptString;
        }

        /// <summary>
        /// Each question gets exactly one line numbered "{n}.1."; for example, the third question
        /// in the list is written as "3.1.".
        /// </summary>
        private static string EncodeQuestions(int titleTextDataCode, List<QuestionModel> questions)
        {
            string promptString = "## " + TextData.Get(titleTextDataCode) + "\n";
            foreach (var (q, i) in questions.Select((q, i) => (q, i)))
            {
                // If several answers are marked selected, only the first one is reported.
                var selectedAnswer = q.Answers.FirstOrDefault(a => a.Selected);
                var pre = $"{i + 1}.1.";
                if (selectedAnswer is null)
                {
                    var noAnswerString = TextData.Get(478);
                    // With no selection, the line shows the correct answer's title; First throws
                    // InvalidOperationException if no answer is marked Correct.
                    promptString += $"{pre} {noAnswerString} ({TextData.Get(477)}: {q.Answers.First(a => a.Correct).Title})\n";
                }
                else
                {
                    var statusText = IconToStatusText(
                        selectedAnswer.Correct
                            ? ReportAttributeLineViewController.DetailIconType.CorrectAction
                            : ReportAttributeLineViewController.DetailIconType.IncorrectAction);
                    promptString += $"{pre} {selectedAnswer.Title}. {selectedAnswer.Description} ({statusText})\n";
                }
            }

            return promptString;
        }

        /// <summary>
        /// Lists actions that were performed but not needed, each followed by its parameter lines
        /// and a closing time line.
        /// </summary>
        private string EncodeUnnecessaryActions()
        {
            string promptString = "## " + TextData.Get(529) + "\n";
            foreach (var (unnecessaryAction, i) in _unnecessaryActions.Select((a, i) => (a, i)))
            {
                var groupIndex = i + 1;
                // The "-5%" is fixed text and is not computed from the action.
                promptString += $"{groupIndex}. {unnecessaryAction.ActionSnapshot.Name} (-5%)";
                promptString += EncodeCriticalError(unnecessaryAction.CriticalError);
                promptString += "\n";
                // The index passed by ref lets the parameter reporter number its lines; whatever
                // value it holds afterwards becomes the sub-number of the time line.
                var index = 1;
                string parametersResult = string.Empty;
                Models.ActionModels.ActionModel.ReportParameterForUnnecessaryAction(unnecessaryAction.ActionSnapshot.Selections, groupIndex, ref index, (indices, text) => parametersResult += $"{string.Join(".", indices)}. {text}\n");
                promptString += parametersResult;


                // If the second action's index ends at 3, this line is numbered "2.3.".
                promptString += $"{string.Join(".", new[] { groupIndex, index })}. {TextData.Get(163)}: {unnecessaryAction.TimePretty()}" + "\n";
            }

            return promptString;
        }

        private string EncodeIncompleteActions()
        {
            string promptString = "## " + TextData.Get(479) + "\n";
            foreach (var (incompleteAction, i) in _incompleteActions.Select((a, i) => (a, i)))
            {
                var groupIndex = i + 1;
                // Named through the grading reference rather than a snapshot, and always shown as
                // "0%".
                promptString += $"{groupIndex}. {incompleteAction.GradingModel.Reference.Name} (0%)";
                promptString += EncodeCriticalError(incompleteAction.CriticalError);
                promptString += "\n";
                var index = 1;
                string parametersResult = string.Empty;
                // The second matcher list is passed empty; the callback collects each numbered
                // parameter line into parametersResult.
                incompleteAction.GradingModel.Reference.ReportParameterForIncompleteAction(incompleteAction.GradingModel.Matchers, new List<Models.Grades.ParameterMatcher>(), groupIndex, ref index, (indices, text) => parametersResult += $"{string.Join(".", indices)}. {text}\n");
                promptString += parametersResult;

                // Uses the expected time range from the grading model instead of a performed time.
                promptString += $"{string.Join(".", new[] { groupIndex, index })}. {TextData.Get(163)}: {incompleteAction.GradingModel.TimeRangePretty()}" + "\n";
            }

            return promptString;
        }

        private string EncodeCompleteActions()
        {
            string promptString = "## " + TextData.Get(290) + "\n";
            foreach (var (completeAction, i) in _completeActions.Select((a, i) => (a, i)))
            {
                var groupIndex = i + 1;
                // The completion fraction is scaled and formatted with no decimals, so 0.756
                // appears as "76%".
                promptString += $"{groupIndex}. {completeAction.ActionSnapshot.Name} ({(completeAction.GetCompletePercentageFloorZero() * 100d):0}%)";
                promptString += EncodeCriticalError(completeAction.CriticalError);
                promptString += "\n";
                var index = 1;
                string parameters = string.Empty;

                // The one-based groupIndex is passed here, as in the other two lists.
                completeAction.ActionSnapshot.ReportParameterForCompleteAction(
                    completeAction.GradingModel.Matchers,
                    new List<Models.Grades.ParameterMatcher>(),
                    groupIndex,
                    ref index,
                    (indices, text, percentage, _, icon) =>
                    {
                        // Only these exact color tags are stripped; any other rich-text tag is
                        // left in the text.
                        text = text.Replace("<color=#0000FF>", "").Replace("</color>", "");
                        parameters += $"{string.Join(".", indices)}. {text} ({percentage}) ({IconToStatusText(icon)})\n";
                    });
                promptString += parameters;

                // An in-range time is reported as correct; otherwise the time line gets the
                // no-activity status, never the incorrect one.
                var timeIsDone = completeAction.SelfTimeInRange() ? ReportAttributeLineViewController.DetailIconType.CorrectAction : ReportAttributeLineViewController.DetailIconType.NoActivity;

                promptString += $"{string.Join(".", new[] { groupIndex, index })}. {TextData.Get(163)}: {completeAction.TimePretty()} ({IconToStatusText(timeIsDone)})" + "\n";
            }

            return promptString;
        }

        /// <summary>
        /// Writes each group's heading line, then recurses into its items through
        /// EncodeReportDiagnosticGroupItem.
        /// </summary>
        private string EncodeReportDiagnosticGroups(ScenarioState scenarioState)
        {
            var promptString = string.Empty;
            foreach (var reportDiagnosticGroup in _reportDiagnosticGroups)
            {
                // Uses the group's own Index rather than a position counter, so numbering follows
                // whatever the group carries.
                promptString += $"{reportDiagnosticGroup.Index}. {reportDiagnosticGroup.Name} ({reportDiagnosticGroup.Percentage:0}%)\n";
                foreach (var reportDiagnosticGroupItem in reportDiagnosticGroup.Items)
                {
                    promptString += EncodeReportDiagnosticGroupItem(reportDiagnosticGroupItem, scenarioState);
                }
            }

            return promptString;
        }

        /// <summary>
        /// Recursive: a subgroup writes its own line and then encodes its children the same way, so
        /// nesting can go to any depth.
        /// </summary>
        private static string EncodeReportDiagnosticGroupItem(ReportDiagnosticGroupItem item, ScenarioState scenarioState)
        {
            switch (item)
            {
                case ReportDiagnosticSubGroup subGroup:
                {
                    // SubIndex elements are joined with dots, so a SubIndex of 1, 2 gives "1.2.".
                    var lastString = $"{string.Join(".", subGroup.SubIndex)}. {subGroup.Name}";
                    // Only exam subgroups can carry a critical error; plain subgroups write just
                    // their name.
                    if (subGroup is ReportDiagnosticSubGroupForExam subGroupForExam)
                        lastString += EncodeCriticalError(subGroupForExam.CriticalError);

                    lastString += "\n";
                    foreach (var subItem in subGroup.Items)
                    {
                        lastString += EncodeReportDiagnosticGroupItem(subItem, scenarioState);
                    }

                    return lastString;
                }
                case ReportDiagnosticEndItem endItem:
                    // Leaf line: tags in the name are resolved through scenarioState, then the
                    // status text and any critical error are appended.
                    return $"{string.Join(".", endItem.SubIndex)}. {scenarioState.FormatTags(endItem.Name)} ({IconToStatusText(endItem.Icon)})" + EncodeCriticalError(endItem.CriticalError) + "\n";
                default:
                    // Any item that is neither a subgroup nor an end item aborts the whole report.
                    throw new Exception("Unknown group item subtype");
            }
        }

        /// <summary>
        /// Maps the four supported icon types to localized status words; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string IconToStatusText(ReportAttributeLineViewController.DetailIconType icon) => icon switch
        {
            ReportAttributeLineViewController.DetailIconType.CorrectAction => TextData.Get(477),
            ReportAttributeLineViewController.DetailIconType.NeutralAction => TextData.Get(525),
            ReportAttributeLineViewController.DetailIconType.IncorrectAction => TextData.Get(509),
            ReportAttributeLineViewController.DetailIconType.NoActivity => TextData.Get(132),
            _ => throw new ArgumentOutOfRangeException()
        };

        /// <summary>
        /// Returns an empty string when there is no error; otherwise it returns the error with a
        /// leading space, so it can be appended directly before the newline.
        /// </summary>
        private static string EncodeCriticalError(Opt<string> criticalError)
        {
            return !criticalError.IsSome(out var error)
                ? ""
                : " (" + TextData.Get(744) + ": " + error + ")";
        }
    }
}
