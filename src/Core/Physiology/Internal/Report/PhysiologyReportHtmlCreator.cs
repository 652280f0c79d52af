/*
 * Builds an HTML results page for a physiology scenario by filling text templates with values from
 * a grader and writing them to disk. Six line-based templates are loaded per instance: the page
 * itself, a section subtitle, and action and parameter rows in a "complete" and a "simple" form.
 * CreateReport fills the header with the score and counts, then appends graded actions, ungraded
 * expected actions and two question groups. CreateAlgo fills a reduced header and lists the
 * expected actions and the correct answers. Copies of the row templates are filled through |name|
 * placeholders and spliced before |parameters| or |body| anchors, so call order sets document
 * order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Physiology.Internal.Grading;
using Core.Physiology.Internal.Models.Action;
using Core.Physiology.Internal.Models.Grading;
using Core.Physiology.Internal.Models.Questions;
using Core.Physiology.Internal.Models.Report;
using Core.Skin;
using UnityEngine;
using AnswerModel = Core.Physiology.Internal.Models.Questions.AnswerModel;

namespace Core.Physiology.Internal.Report
{
    /// <summary>
    /// Holds its own mutable copy of each template, so one instance produces one page. Its public
    /// fields must be set before either Create method runs.
    /// </summary>
    public class PhysiologyReportHtmlCreator
    {
        #region Templates

        /// <summary>
        /// The page template is edited in place by every fill step and written out at the end. The
        /// row templates are only copied, never changed after loading.
        /// </summary>
        private readonly List<string> reportTemplate = LoadTemplate("PhysiologyHtmlParts/report_template");
        private readonly List<string> detailSubtitleTemplate = LoadTemplate("PhysiologyHtmlParts/detail_subtitle_template");
        private readonly List<string> completeActionTemplate = LoadTemplate("PhysiologyHtmlParts/complete_action_template");
        private readonly List<string> completeParameterTemplate = LoadTemplate("PhysiologyHtmlParts/complete_parameter_template");
        private readonly List<string> simpleActionTemplate = LoadTemplate("PhysiologyHtmlParts/simple_action_template");
        private readonly List<string> simpleParameterTemplate = LoadTemplate("PhysiologyHtmlParts/simple_parameter_template");

        /// <summary>
        /// Runs once per template in the field initializers, so each new instance loads its
        /// resources again.
        /// </summary>
        private static List<string> LoadTemplate(string fileName)
        {
            // Splits on '\n' and drops empty lines, so blank template lines are not kept. Any
            // index into the list counts only non-empty lines. A missing resource makes Load
            // return null, and construction fails when .text is read.
            var template = UnityEngine.Resources.Load<TextAsset>(fileName).text.Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();

            // fix theme colors
            var replColor = ColorManager.TranslateColorCodeOnly("#9D00F8");
            for (var i = 0; i < template.Count; i++)
                template[i] = template[i].Replace("#9D00F8", replColor);

            return template;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Icon names are inserted verbatim into the template's |icon| placeholder. The template
        /// decides how a name becomes an image.
        /// </summary>
        private const string IconPass = "icon_Pass";
        private const string IconError = "icon_Error";
        private const string IconSkipped = "icon_Skipped";
        private const string IconNotInTime = "icon_NotInTime";
        /// <summary>
        /// Hex colours go into |color| placeholders. Green marks passed rows, red marks failed or
        /// missing rows, and black marks neutral rows in question and algorithm lists.
        /// </summary>
        private const string ColorGreen = "#2EABA6";
        private const string ColorRed = "#D1307D";
        private const string ColorBlack = "#000000";

        #endregion

        #region Public API

        /// <summary>
        /// Input fields read by the fill methods. All must be assigned before CreateReport or
        /// CreateAlgo, except imageBytes, which only CreateReport reads.
        /// </summary>
        public string userName;
        public DateTime launchTime;
        public CaseMode caseMode;
        public ScenarioSelectorData scenario;
        public Grader grader;
        /// <summary>
        /// One pair per action that has an ActionModel, in the same order as grader.ReportActions.
        /// Item1 fills the left image and Item2 the right, both as Base64. A shorter list throws
        /// ArgumentOutOfRangeException when the first missing index is read.
        /// </summary>
        public List<(byte[], byte[])> imageBytes;
        /// <summary>
        /// Both Create methods append ".html" to this path and overwrite any file already there.
        /// </summary>
        public string reportPathNoFileExtension;

        /// <summary>
        /// Order matters. Each section is inserted just before the |body| anchor, which keeps
        /// moving down. The page therefore reads: graded actions, ungraded expected actions,
        /// questions where Diagnosis is true, then the other questions. Header placeholders are
        /// consumed by the first fill, so a second call on the same instance logs errors and
        /// appends duplicate sections.
        /// </summary>
        public void CreateReport()
        {
            FillHeaderReport();
            FillCompleteActions();
            FillIncompleteActions();

            // Questions are split on the Diagnosis flag into two subtitled groups. An empty group
            // adds nothing, not even its subtitle.
            FillQuestionsReport(grader.Questions.Where(q => q.Diagnosis).ToList(), TextData.Get(147));
            FillQuestionsReport(grader.Questions.Where(q => !q.Diagnosis).ToList(), TextData.Get(480));

            // Writes each list entry as one line. Lines carry no trailing '\n', because Split
            // removed it.
            File.WriteAllLines(reportPathNoFileExtension + ".html", reportTemplate);
        }

        /// <summary>
        /// Same shape as CreateReport, but with no score, counts or images. FillHeaderAlgo must run
        /// first, because it removes a fixed line range that must not yet include appended rows.
        /// </summary>
        public void CreateAlgo()
        {
            FillHeaderAlgo();
            FillAlgoActions();

            // Question groups are filled the same way as in CreateReport, but only the correct
            // answers are shown.
            FillQuestionsAlgo(grader.Questions.Where(q => q.Diagnosis).ToList(), TextData.Get(147));
            FillQuestionsAlgo(grader.Questions.Where(q => !q.Diagnosis).ToList(), TextData.Get(480));

            File.WriteAllLines(reportPathNoFileExtension + ".html", reportTemplate);
        }

        #endregion

        #region Fill all

        /// <summary>
        /// Numbers questions from 1 within the group. Each question becomes one black action row
        /// holding one parameter row, numbered index.1. The row shows the chosen answer with a pass
        /// or error icon. If nothing was chosen, it shows a skipped icon and the correct answer's
        /// title.
        /// </summary>
        private void FillQuestionsReport(IReadOnlyCollection<QuestionModel> questions, string subtitle)
        {
            if (!questions.Any())
                return;

            // The template is copied before filling, because Replace consumes the placeholder and
            // the shared template must stay reusable.
            var detail = new List<string>(detailSubtitleTemplate);
            Replace(detail, "detail_subtitle", subtitle);

            AppendBefore(reportTemplate, "body", detail);

            // Select with an index produces 1-based paragraph numbers. For example, the third
            // question in the list gets "3." and its answer row "3.1.".
            foreach (var (question, index) in questions.Select((question, index) => (question, index + 1)))
            {
                var actionTemplate = new List<string>(simpleActionTemplate);
                ReplaceAll(actionTemplate, "color", ColorBlack);
                Replace(actionTemplate, "paragraph", $"{index}.");
                Replace(actionTemplate, "name", question.Question);
                Replace(actionTemplate, "percent", "");

                // Only the first answer flagged Selected is used if several are flagged.
                var selectedAnswer = question.Answers.FirstOrDefault(a => a.Selected);
                var icon = IconPass;
                var correction = string.Empty;
                string summarySelectedAnswer;

                // A wrong selected answer only switches the icon to error. Correction stays empty,
                // so the right answer is shown only when the question was skipped.
                if (selectedAnswer != null)
                {
                    summarySelectedAnswer = $"{selectedAnswer.Title}. {selectedAnswer.Description}";
                    if (!selectedAnswer.Correct)
                        icon = IconError;
                }
                else
                {
                    // The skipped text ends in ". " so it reads as a sentence before the
                    // correction text that follows it in the template.
                    summarySelectedAnswer = TextData.Get(478) + ". ";
                    icon = IconSkipped;
                    // First throws InvalidOperationException if a skipped question has no answer
                    // marked Correct.
                    var correct = question.Answers.First(a => a.Correct);
                    correction = TextData.Get(477) + ": " + correct.Title;
                }

                var parameterTemplate = new List<string>(simpleParameterTemplate);
                Replace(parameterTemplate, "paragraph", $"{index}.1.");
                Replace(parameterTemplate, "icon", icon);
                Replace(parameterTemplate, "description", summarySelectedAnswer);
                Replace(parameterTemplate, "correction", correction);

                // The parameter row goes before the action row's |parameters| anchor, then the
                // whole action block goes before the page's |body| anchor.
                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                AppendBefore(reportTemplate, "body", actionTemplate);
            }
        }

        /// <summary>
        /// Lists each question with its correct answer's title, with no icon and no correction. The
        /// selected answers play no part here.
        /// </summary>
        private void FillQuestionsAlgo(IReadOnlyCollection<QuestionModel> questions, string subtitle)
        {
            if (!questions.Any())
                return;

            var detail = new List<string>(detailSubtitleTemplate);
            Replace(detail, "detail_subtitle", subtitle);

            AppendBefore(reportTemplate, "body", detail);

            foreach (var (question, index) in questions.Select((question, index) => (question, index + 1)))
            {
                var actionTemplate = new List<string>(simpleActionTemplate);
                ReplaceAll(actionTemplate, "color", ColorBlack);
                Replace(actionTemplate, "paragraph", $"{index}.");
                Replace(actionTemplate, "name", question.Question);
                Replace(actionTemplate, "percent", "");

                // Despite the variable name, this is the first answer marked Correct. First throws
                // if there is none.
                var selectedAnswer = question.Answers.First(a => a.Correct);

                var parameterTemplate = new List<string>(simpleParameterTemplate);
                Replace(parameterTemplate, "paragraph", $"{index}.1.");
                Replace(parameterTemplate, "icon", "");
                Replace(parameterTemplate, "description", selectedAnswer.Title);
                Replace(parameterTemplate, "correction", "");

                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                AppendBefore(reportTemplate, "body", actionTemplate);
            }
        }

        /// <summary>
        /// Covers report actions that have no ActionModel. Each is drawn red at 0% with skipped
        /// icons. The rows list the values the grading model expected, taken from its Reference
        /// parameters.
        /// </summary>
        private void FillIncompleteActions()
        {
            // The filter is the complement of FillCompleteActions, so each report action lands in
            // exactly one of the two sections.
            var actions = grader.ReportActions.Where(ra => ra.ActionModel == null).ToList();
            if (!actions.Any())
                return;

            var subtitle = new List<string>(detailSubtitleTemplate);
            Replace(subtitle, "detail_subtitle", TextData.Get(479));

            AppendBefore(reportTemplate, "body", subtitle);

            foreach (var (action, index) in actions.Select((action, index) => (action, index + 1)))
            {
                // Paragraph numbering restarts at 1 in this section, independent of the
                // graded-actions section above it.
                int paragraph = index;

                var actionTemplate = new List<string>(simpleActionTemplate);
                ReplaceAll(actionTemplate, "color", ColorRed);
                Replace(actionTemplate, "paragraph", $"{paragraph}.");
                Replace(actionTemplate, "name", action.GradingModel.Reference.Name);
                Replace(actionTemplate, "percent", "0%");

                // subindex is shared with the local ProcessMatchers through the closure. Each
                // emitted row takes the current value and then increments it, so the time row gets
                // the next free number. For example, two matcher rows take 1.1 and 1.2, and the
                // time row takes 1.3.
                var subindex = 1;
                // Matcher rows must be generated before the time row. Both go before |parameters|,
                // so the time row ends up last in both order and numbering.
                ProcessMatchers(action.GradingModel.Matchers, action.GradingModel.Reference.Parameters);

                // The final row states the expected time window, as formatted by TimeRangePretty.
                var parameterTemplate = new List<string>(simpleParameterTemplate);
                Replace(parameterTemplate, "icon", IconSkipped);
                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex}.");
                Replace(parameterTemplate, "description", TextData.Get(163) + ": " + action.GradingModel.TimeRangePretty());
                Replace(parameterTemplate, "correction", "");

                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                AppendBefore(reportTemplate, "body", actionTemplate);

                // Walks the matchers in order and pairs each one with the Reference parameter of
                // the same id. It emits one skipped row per pair whose types agree. Pairs that do
                // not agree, or match no known matcher type, are passed over without output.
                void ProcessMatchers(List<ComplexParameterMatcherModel> matchers, IReadOnlyCollection<IImmutComplexActionParameterModel> parameters)
                {
                    foreach (var matcher in matchers)
                    {
                        // FirstOrDefault yields null when no parameter has this id. Null fails
                        // every type test below, so that matcher emits nothing.
                        var parameter = parameters.FirstOrDefault(p => p.GetId() == matcher.Id);

                        // Inside the switch, "continue" moves to the next matcher. The "break" in
                        // the sub-selection case reaches the same point, because nothing follows
                        // the switch.
                        switch (matcher)
                        {
                            case ComplexParameterNumberMatcherModel numberMatcher:
                            {
                                // The row text is the parameter name followed by the matcher's
                                // allowed range description.
                                if (parameter is not ImmutComplexActionParameterNumberModel number)
                                    continue;

                                var parameterTemplate = new List<string>(simpleParameterTemplate);
                                Replace(parameterTemplate, "icon", IconSkipped);
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "description", number.Name + ": " + numberMatcher.GetRangeDescription());
                                Replace(parameterTemplate, "correction", "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                                break;
                            }
                            case ComplexParameterUnitNumberMatcherModel numberUnitMatcher:
                            {
                                if (parameter is not ImmutComplexActionParameterUnitNumberModel numberUnit)
                                    continue;

                                var parameterTemplate = new List<string>(simpleParameterTemplate);
                                Replace(parameterTemplate, "icon", IconSkipped);
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "description", numberUnit.Name + ": " + numberUnitMatcher.GetRangeDescription(null, numberUnit));
                                Replace(parameterTemplate, "correction", "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                                break;
                            }
                            case ComplexParameterSelectionMatcherModel selectionMatcher:
                            {
                                if (parameter is not ImmutComplexActionParameterSelectionModel selection)
                                    continue;

                                var parameterTemplate = new List<string>(simpleParameterTemplate);
                                Replace(parameterTemplate, "icon", IconSkipped);
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "description", selection.Name + ": " + selection.GetValueName(selectionMatcher.Value));
                                Replace(parameterTemplate, "correction", "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                                break;
                            }
                            // A sub-selection matcher produces its own row. It may then descend
                            // into the nested matchers of an option, which reuse the same
                            // paragraph and keep advancing subindex.
                            case ComplexParameterSubSelectionMatcherModel subSelectionMatcher:
                            {
                                if (parameter is not ImmutComplexActionParameterSubSelectionModel subSelection)
                                    break;

                                var parameterTemplate = new List<string>(simpleParameterTemplate);
                                Replace(parameterTemplate, "icon", IconSkipped);
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                // Names the option the matcher expects. First throws if the
                                // parameter has no option with that id.
                                Replace(parameterTemplate, "description", subSelection.Name + ": " + subSelection.Options.First(o => o.Id == subSelectionMatcher.SelectedOptionId).Name);
                                Replace(parameterTemplate, "correction", "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);

                                // The nested parameters come from the option selected on the
                                // Reference parameter, while the nested matchers come from the
                                // matcher. First throws if the selected id is not among the
                                // options.
                                var selectedSubSelectorOption = subSelection.Options.First(o => o.Id == subSelection.SelectedOptionId);

                                // Recursion happens only when both nested lists exist, so an
                                // option without parameters ends the branch quietly.
                                if (subSelectionMatcher.SelectedOptionMatchers != null && selectedSubSelectorOption.Parameters != null)
                                    ProcessMatchers(subSelectionMatcher.SelectedOptionMatchers, selectedSubSelectorOption.Parameters);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Algorithm view: every report action with a GradingModel, in neutral black with no icons
        /// or percentages. Each row shows the expected parameter values and the time window from
        /// the Reference model. The numbering and matcher walk follow the same rules as
        /// FillIncompleteActions.
        /// </summary>
        private void FillAlgoActions()
        {
            // Unlike the report sections, this filter is on GradingModel, so actions with or
            // without an ActionModel can both appear here.
            var actions = grader.ReportActions.Where(ra => ra.GradingModel != null).ToList();
            if (!actions.Any())
                return;

            var subtitle = new List<string>(detailSubtitleTemplate);
            Replace(subtitle, "detail_subtitle", TextData.Get(290));

            AppendBefore(reportTemplate, "body", subtitle);

            foreach (var (action, index) in actions.Select((action, index) => (action, index + 1)))
            {
                int paragraph = index;

                var actionTemplate = new List<string>(simpleActionTemplate);
                ReplaceAll(actionTemplate, "color", ColorBlack);
                Replace(actionTemplate, "paragraph", $"{paragraph}.");
                Replace(actionTemplate, "name", action.GradingModel.Reference.Name);
                Replace(actionTemplate, "percent", "");

                // Shared with ProcessMatchers through the closure. The time row below takes
                // whatever value is left after all matcher rows.
                var subindex = 1;
                ProcessMatchers(action.GradingModel.Matchers, action.GradingModel.Reference.Parameters);

                // Always the last row of the block, showing TextData 163 and the expected time
                // range.
                var parameterTemplate = new List<string>(simpleParameterTemplate);
                Replace(parameterTemplate, "icon", "");
                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex}.");
                Replace(parameterTemplate, "description", TextData.Get(163) + ": " + action.GradingModel.TimeRangePretty());
                Replace(parameterTemplate, "correction", "");

                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                AppendBefore(reportTemplate, "body", actionTemplate);

                // Same traversal as in FillIncompleteActions, but each row gets an empty icon.
                // Matcher and parameter type mismatches are skipped rather than thrown.
                void ProcessMatchers(List<ComplexParameterMatcherModel> matchers, IReadOnlyCollection<IImmutComplexActionParameterModel> parameters)
                {
                    foreach (var matcher in matchers)
                    {
                        var parameter = parameters.FirstOrDefault(p => p.GetId() == matcher.Id);

                        switch (matcher)
                        {
                            case ComplexParameterNumberMatcherModel numberMatcher:
                            {
                                if (parameter is not ImmutComplexActionParameterNumberModel number)
                                    continue;

                                var parameterTemplate = new List<string>(simpleParameterTemplate);
                                Replace(parameterTemplate, "icon", "");
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "description", number.Name + ": " + numberMatcher.GetRangeDescription());
                                Replace(parameterTemplate, "correction", "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                                break;
                            }
                            case ComplexParameterUnitNumberMatcherModel numberUnitMatcher:
                            {
                                if (parameter is not ImmutComplexActionParameterUnitNumberModel numberUnit)
                                    continue;

                                var parameterTemplate = new List<string>(simpleParameterTemplate);
                                Replace(parameterTemplate, "icon", "");
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "description", numberUnit.Name + ": " + numberUnitMatcher.GetRangeDescription(null, numberUnit));
                                Replace(parameterTemplate, "correction", "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                                break;
                            }
                            case ComplexParameterSelectionMatcherModel selectionMatcher:
                            {
                                if (parameter is not ImmutComplexActionParameterSelectionModel selection)
                                    continue;

                                var parameterTemplate = new List<string>(simpleParameterTemplate);
                                Replace(parameterTemplate, "icon", "");
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "description", selection.Name + ": " + selection.GetValueName(selectionMatcher.Value));
                                Replace(parameterTemplate, "correction", "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                                break;
                            }
                            case ComplexParameterSubSelectionMatcherModel subSelectionMatcher:
                            {
                                if (parameter is not ImmutComplexActionParameterSubSelectionModel subSelection)
                                    break;

                                var parameterTemplate = new List<string>(simpleParameterTemplate);
                                Replace(parameterTemplate, "icon", "");
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "description", subSelection.Name + ": " + subSelection.Options.First(o => o.Id == subSelectionMatcher.SelectedOptionId).Name);
                                Replace(parameterTemplate, "correction", "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);

                                var selectedSubSelectorOption = subSelection.Options.First(o => o.Id == subSelection.SelectedOptionId);

                                if (subSelectionMatcher.SelectedOptionMatchers != null && selectedSubSelectorOption.Parameters != null)
                                    ProcessMatchers(subSelectionMatcher.SelectedOptionMatchers, selectedSubSelectorOption.Parameters);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Covers actions that have an ActionModel. Each gets the complete row template with two
        /// images, a total percentage and colour, one row per graded parameter, and a final time
        /// row. Gradable actions are checked matcher by matcher against the values entered.
        /// Non-gradable actions list every entered parameter as an error.
        /// </summary>
        private void FillCompleteActions()
        {
            // The index in this filtered list selects the image pair, so imageBytes must follow
            // the same order.
            var actions = grader.ReportActions.Where(ra => ra.ActionModel != null).ToList();
            if (!actions.Any())
                return;

            var subtitle = new List<string>(detailSubtitleTemplate);
            Replace(subtitle, "detail_subtitle", TextData.Get(290));

            AppendBefore(reportTemplate, "body", subtitle);

            // paragraph is 1-based, and paragraph - 1 indexes imageBytes. For example, the first
            // complete action uses imageBytes[0].
            foreach (var (action, index) in actions.Select((action, index) => (action, index + 1)))
            {
                int paragraph = index;

                var actionTemplate = new List<string>(completeActionTemplate);
                Replace(actionTemplate, "paragraph", $"{paragraph}.");
                // Base64 text goes straight into the template. The template supplies any data-URI
                // prefix it needs.
                Replace(actionTemplate, "left_image", Convert.ToBase64String(imageBytes[paragraph - 1].Item1));
                Replace(actionTemplate, "right_image", Convert.ToBase64String(imageBytes[paragraph - 1].Item2));
                Replace(actionTemplate, "name", action.ActionModel.Name);

                // Gradable decides between the matcher path and ProcessNonGradable, and colours
                // the block and time row.
                var gradable = action.Gradable;

                // For gradable actions the completion fraction is scaled to a whole percent using
                // the "0" format. For example, 0.876 becomes "88%".
                var totalPercent = (gradable ? $"{action.GetCompletePercentageFloorZero() * 100:0}" : "-5") + "%";
                var totalColor = ColorGreen;
                var totalIcon = IconPass;

                // Any one of these conditions is enough to turn the whole action block red with
                // the error icon. Otherwise it stays green with the pass icon.
                if (!gradable || action.Error() || action.NotInTime())
                {
                    totalColor = ColorRed;
                    totalIcon = IconError;
                }

                ReplaceAll(actionTemplate, "color", totalColor);
                Replace(actionTemplate, "total_icon", totalIcon);
                Replace(actionTemplate, "total_percent", totalPercent);

                var subindex = 1;

                // Gradable actions compare GradingModel matchers against the parameters the user
                // entered. The others only list those parameters.
                if (gradable)
                    ProcessMatchers(action.GradingModel.Matchers, action.ActionModel.Parameters);
                else
                    ProcessNonGradable(action.ActionModel.Parameters);

                // The time row is added after all parameter rows, so it takes the last subindex.
                var parameterTemplate = new List<string>(completeParameterTemplate);
                ReplaceAll(parameterTemplate, "color", gradable ? (action.NotInTime() ? ColorRed : ColorGreen) : ColorRed);

                // The flag passed in is the in-time result. Non-gradable actions show no
                // percentage here.
                var percent = gradable ? action.GradingModel.GetFormatedTimePercentage(!action.NotInTime()) : "";
                Replace(parameterTemplate, "percent", percent);
                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex}.");
                Replace(parameterTemplate, "icon", gradable ? (action.NotInTime() ? IconNotInTime : IconPass) : IconError);
                Replace(parameterTemplate, "description", TextData.Get(163) + ": " + action.TimePretty());
                Replace(parameterTemplate, "correction", "");
                AppendBefore(actionTemplate, "parameters", parameterTemplate);

                AppendBefore(reportTemplate, "body", actionTemplate);

                // Pairs each matcher with the entered parameter of the same id. Each pair emits a
                // green or red row with the matcher's formatted percentage. A failed row's text
                // ends in ". " and carries the expected value as a correction.
                void ProcessMatchers(List<ComplexParameterMatcherModel> matchers, IReadOnlyCollection<IImmutComplexActionParameterModel> parameters)
                {
                    foreach (var matcher in matchers)
                    {
                        // The null-conditional lets a null parameter list give a null parameter.
                        // That null fails every type guard and reaches the default branch.
                        var parameter = parameters?.FirstOrDefault(p => p.GetId() == matcher.Id);

                        switch (matcher)
                        {
                            // Each case needs both the matcher type and the parameter type to
                            // agree, through the when guard. A missing parameter or one of another
                            // type falls through to default.
                            case ComplexParameterNumberMatcherModel numberMatcher when parameter is ImmutComplexActionParameterNumberModel number:
                            {
                                var success = numberMatcher.Matches(number);

                                var parameterTemplate = new List<string>(completeParameterTemplate);
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "percent", matcher.GetFormatedPercentage(success));
                                ReplaceAll(parameterTemplate, "color", success ? ColorGreen : ColorRed);
                                Replace(parameterTemplate, "icon", success ? IconPass : IconError);
                                Replace(parameterTemplate, "description", number.DescriptionPretty() + (!success ? ". " : ""));
                                Replace(parameterTemplate, "correction", !success ? (TextData.Get(477) + ": " + numberMatcher.GetRangeDescription()) : "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                                break;
                            }
                            case ComplexParameterUnitNumberMatcherModel numberUnitMatcher when parameter is ImmutComplexActionParameterUnitNumberModel numberUnit:
                            {
                                var success = numberUnitMatcher.Matches(numberUnit);

                                var parameterTemplate = new List<string>(completeParameterTemplate);
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "percent", matcher.GetFormatedPercentage(success));
                                ReplaceAll(parameterTemplate, "color", success ? ColorGreen : ColorRed);
                                Replace(parameterTemplate, "icon", success ? IconPass : IconError);
                                Replace(parameterTemplate, "description", numberUnit.DescriptionPretty() + (!success ? ". " : ""));
                                // Passes the unit selected on the entered parameter to
                                // GetRangeDescription. The incomplete and algorithm views pass
                                // null here.
                                Replace(parameterTemplate, "correction", !success ? (TextData.Get(477) + ": " + numberUnitMatcher.GetRangeDescription(numberUnit.SelecetedUnitId, numberUnit)) : "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                                break;
                            }
                            case ComplexParameterSelectionMatcherModel selectionMatcher when parameter is ImmutComplexActionParameterSelectionModel selection:
                            {
                                var parameterTemplate = new List<string>(completeParameterTemplate);
                                var success = selectionMatcher.Matches(selection);
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "percent", matcher.GetFormatedPercentage(success));
                                ReplaceAll(parameterTemplate, "color", success ? ColorGreen : ColorRed);
                                Replace(parameterTemplate, "icon", success ? IconPass : IconError);
                                Replace(parameterTemplate, "description", selection.DescriptionPretty() + (!success ? ". " : ""));
                                Replace(parameterTemplate, "correction", !success ? (TextData.Get(477) + ": " + selection.GetValueName(selectionMatcher.Value)) : "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                                break;
                            }
                            // Success here is plain equality of the expected and selected option
                            // ids. No Matches call is involved.
                            case ComplexParameterSubSelectionMatcherModel subSelectionMatcher when parameter is ImmutComplexActionParameterSubSelectionModel subSelection:
                            {
                                var parameterTemplate = new List<string>(completeParameterTemplate);
                                // For example, expected option 3 with option 3 selected succeeds.
                                // Selecting option 5 gives a red row whose correction names option
                                // 3 through GetOptionName.
                                var success = subSelectionMatcher.SelectedOptionId == subSelection.SelectedOptionId;
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "percent", matcher.GetFormatedPercentage(success));
                                ReplaceAll(parameterTemplate, "color", success ? ColorGreen : ColorRed);
                                Replace(parameterTemplate, "icon", success ? IconPass : IconError);
                                Replace(parameterTemplate, "description", subSelection.DescriptionPrettyHeaderOnly() + (!success ? ". " : ""));
                                Replace(parameterTemplate, "correction", !success ? (TextData.Get(477) + ": " + subSelection.GetOptionName(subSelectionMatcher.SelectedOptionId)) : "");

                                AppendBefore(actionTemplate, "parameters", parameterTemplate);

                                // Nested matchers are only checked under a correctly chosen
                                // option. A wrong choice adds no nested rows, so there are no
                                // per-parameter results for options the user did not pick.
                                if (!success || subSelectionMatcher.SelectedOptionMatchers == null)
                                    break;

                                // The nested parameters come from the option the user selected. If
                                // its Parameters is null, the ?. above makes every nested matcher
                                // hit the default branch.
                                var selectedSubSelectorOption = subSelection.Options.First(o => o.Id == subSelection.SelectedOptionId);
                                ProcessMatchers(subSelectionMatcher.SelectedOptionMatchers, selectedSubSelectorOption.Parameters);
                                break;
                            }
                            // Throws and aborts report creation. The message carries the matcher
                            // id and the parameter type, or an empty type when the parameter is
                            // null.
                            default:
                                throw new Exception($"[PhysiologyReportHtmlCreator] Matcher and Parameter types mismatch {matcher.Id} in {parameter?.GetType()}");
                        }
                    }
                }
                // Emits a red error row with no percentage for every entered parameter, descending
                // into the selected option of each sub-selection. A null collection throws
                // NullReferenceException at the foreach.
                void ProcessNonGradable(IReadOnlyCollection<IImmutComplexActionParameterModel> parameters)
                {
                    foreach (var parameter in parameters)
                    {
                        switch (parameter)
                        {
                            case ImmutComplexActionParameterNumberModel number:
                            {
                                var parameterTemplate = new List<string>(completeParameterTemplate);
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "percent", "");
                                ReplaceAll(parameterTemplate, "color", ColorRed);
                                Replace(parameterTemplate, "icon", IconError);
                                Replace(parameterTemplate, "description", number.DescriptionPretty());
                                Replace(parameterTemplate, "correction", "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                                break;
                            }
                            case ImmutComplexActionParameterUnitNumberModel numberUnit:
                            {
                                var parameterTemplate = new List<string>(completeParameterTemplate);
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "percent", "");
                                ReplaceAll(parameterTemplate, "color", ColorRed);
                                Replace(parameterTemplate, "icon", IconError);
                                Replace(parameterTemplate, "description", numberUnit.DescriptionPretty());
                                Replace(parameterTemplate, "correction", "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                                break;
                            }
                            case ImmutComplexActionParameterSelectionModel selection:
                            {
                                var parameterTemplate = new List<string>(completeParameterTemplate);
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "percent", "");
                                ReplaceAll(parameterTemplate, "color", ColorRed);
                                Replace(parameterTemplate, "icon", IconError);
                                Replace(parameterTemplate, "description", selection.DescriptionPretty());
                                Replace(parameterTemplate, "correction", "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);
                                break;
                            }
                            case ImmutComplexActionParameterSubSelectionModel subSelection:
                            {
                                var parameterTemplate = new List<string>(completeParameterTemplate);
                                Replace(parameterTemplate, "paragraph", $"{paragraph}.{subindex++}.");
                                Replace(parameterTemplate, "percent", "");
                                ReplaceAll(parameterTemplate, "color", ColorRed);
                                Replace(parameterTemplate, "icon", IconError);
                                Replace(parameterTemplate, "description", subSelection.DescriptionPrettyHeaderOnly());
                                Replace(parameterTemplate, "correction", "");
                                AppendBefore(actionTemplate, "parameters", parameterTemplate);

                                // First throws if the selected id matches no option. A null
                                // Parameters list stops the descent at that level.
                                var selectedSubSelectorOption = subSelection.Options.First(o => o.Id == subSelection.SelectedOptionId);

                                if (selectedSubSelectorOption.Parameters == null)
                                    break;

                                ProcessNonGradable(selectedSubSelectorOption.Parameters);
                                break;
                            }
                            // Constant parameters are passed over without a row, so they do not
                            // use a subindex.
                            case ImmutComplexActionParameterConstantModel:
                                break;
                            // Any other parameter type aborts report creation with this exception.
                            default:
                                throw new Exception($"[PhysiologyReportHtmlCreator.NonGradable] Unknown parameter type {parameter?.GetType()}");
                        }
                    }
                }
            }
        }

        #endregion

        #region Fill header

        /// <summary>
        /// Fills the page header: title, scenario name, user, start time and elapsed time, mode and
        /// specialisations, the score circle, and the four action counts. Each Replace targets the
        /// first line holding that placeholder.
        /// </summary>
        private void FillHeaderReport()
        {
            Replace(reportTemplate, "title", TextData.Get(289));
            Replace(reportTemplate, "subtitle", scenario.name);
            Replace(reportTemplate, "info1", userName);

            var info2Start = TextData.Get(136);
            var info2Launch = launchTime.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            var info2Time = launchTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            var info2Training = TextData.Get(351);
            // Elapsed time is measured when the report is built, so launchTime must be local time
            // like DateTime.Now. TimeSpan "hh" is the hours component, so a run of a day or more
            // loses the days. For example, a start at 09:15:00 and a build at 10:47:30 gives
            // "01:32:30".
            var info2Trval = (DateTime.Now - launchTime).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
            var info2 = $"{info2Start}: {info2Launch} {info2Time} | {info2Training}: {info2Trval}";
            Replace(reportTemplate, "info2", info2);

            var info3S = scenario.GetFullLocalizedSpecializationsHeading();
            var info3T = TextData.GetFullLocalizedTitle(caseMode) + " | " + info3S;
            Replace(reportTemplate, "info3", info3T);

            Replace(reportTemplate, "info4", string.Empty);

            // The total is treated as a 0..1 fraction. For example, 0.734 is shown as "73"
            // wherever |total_score| appears.
            var totalPercent = grader.CalculateTotalPercent();
            ReplaceAll(reportTemplate, "total_score", $"{totalPercent * 100:0}");
            // Red falls and green rises with the score, each doubled and clamped to 0..1, with
            // blue always 0. For example, 0.25 gives (1, 0.5, 0), 0.5 gives (1, 1, 0), and 1.0
            // gives (0, 1, 0).
            var color = new Color(Mathf.Clamp(2f * (1f - (float)totalPercent), 0, 1), Mathf.Clamp(2f * (float)totalPercent, 0, 1), 0);
            ReplaceAll(reportTemplate, "circle_color", "#" + ColorUtility.ToHtmlStringRGB(color));
            Replace(reportTemplate, "correct_title", TextData.Get(126));
            Replace(reportTemplate, "incomplete_title", TextData.Get(131));
            Replace(reportTemplate, "error_title", TextData.Get(283));
            Replace(reportTemplate, "not_in_time_title", TextData.Get(132));
            // The count values go straight into single placeholders, so each count label appears
            // once in the template.
            Replace(reportTemplate, "correct_count", grader.CalculateCompleteActions());
            Replace(reportTemplate, "incomplete_count", grader.CalculateIncompleteActions());
            Replace(reportTemplate, "error_count", grader.CalculateErrorActions());
            Replace(reportTemplate, "not_in_time_count", grader.CalculateNotInTimeActions());
            Replace(reportTemplate, "detail_title", TextData.Get(264));
        }

        /// <summary>
        /// Same header data as FillHeaderReport, without score or counts. It then cuts out a fixed
        /// block of template lines.
        /// </summary>
        private void FillHeaderAlgo()
        {
            Replace(reportTemplate, "title", TextData.Get(610));
            Replace(reportTemplate, "subtitle", scenario.name);
            Replace(reportTemplate, "info1", userName);

            var info2Start = TextData.Get(136);
            var info2Launch = launchTime.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            var info2Time = launchTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            var info2Training = TextData.Get(351);
            var info2Trval = (DateTime.Now - launchTime).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
            var info2 = $"{info2Start}: {info2Launch} {info2Time} | {info2Training}: {info2Trval}";
            Replace(reportTemplate, "info2", info2);

            var info3S = scenario.GetFullLocalizedSpecializationsHeading();
            var info3T = TextData.GetFullLocalizedTitle(caseMode) + " | " + info3S;
            Replace(reportTemplate, "info3", info3T);

            Replace(reportTemplate, "info4", string.Empty);

            // This removes 72 lines starting at index 74 of the template as loaded. Empty lines
            // are already dropped and no rows have been appended yet. Editing report_template
            // above or inside that block shifts what gets removed.
            reportTemplate.RemoveRange(74, 72);
        }

        #endregion

        #region Utils

        /// <summary>
        /// Inserts all lines of value, in order, just before the first line holding |anchor|. The
        /// anchor line stays and moves down, so later appends land after earlier ones. For example,
        /// with the anchor at index 10 and three lines inserted, they fill 10 to 12 and the anchor
        /// moves to 13.
        /// </summary>
        private static void AppendBefore(IList<string> where, string anchor, IList<string> value)
        {
            // Placeholders and anchors are always wrapped in pipes, so callers pass only the bare
            // name.
            anchor = $"|{anchor}|";

            for (var a = 0; a < where.Count; a++)
            {
                if (!where[a].Contains(anchor))
                    continue;

                // Inserting at a + v keeps the inserted lines in their source order ahead of the
                // anchor.
                for (var v = 0; v < value.Count; v++)
                {
                    where.Insert(a + v, value[v]);
                }

                // Only the first anchor occurrence is used. A missing anchor is logged and not
                // thrown, so the section is silently dropped from the page.
                return;
            }

            Debug.LogError("[PhysiologyReportHtmlCreator] AppendBefore: could not found anchor named " + anchor);
        }

        /// <summary>
        /// Fills only the first line containing |placeholder|. Within that line, string.Replace
        /// swaps every occurrence. Because the placeholder is gone afterwards, templates are copied
        /// before each fill.
        /// </summary>
        private static void Replace(IList<string> where, string placeholder, string value)
        {
            placeholder = $"|{placeholder}|";

            for (var a = 0; a < where.Count; a++)
            {
                if (!where[a].Contains(placeholder))
                    continue;

                where[a] = where[a].Replace(placeholder, value);

                // Returning here leaves any later lines with the same placeholder unfilled. Use
                // ReplaceAll for values that appear on several lines.
                return;
            }

            Debug.LogError("[PhysiologyReportHtmlCreator] Replace: could not found placeholder named " + placeholder);
        }

        /// <summary>
        /// Replaces the placeholder on every line and logs an error only when no line held it.
        /// </summary>
        private static void ReplaceAll(IList<string> where, string placeholder, string value)
        {
            var replaced = 0;
            placeholder = $"|{placeholder}|";

            for (var a = 0; a < where.Count; a++)
            {
                if (!where[a].Contains(placeholder))
                    continue;

                replaced++;
                where[a] = where[a].Replace(placeholder, value);
            }

            // A count of zero means the placeholder was absent or already consumed. Either case is
            // logged, not thrown, and the template is left unchanged.
            if (replaced != 0)
                return;

            Debug.LogError("[PhysiologyReportHtmlCreator] ReplaceAll: could not found placeholder named " + placeholder);
        }

        #endregion
    }
}
