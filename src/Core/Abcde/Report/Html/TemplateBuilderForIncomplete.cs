/*
 * Builds the HTML rows for an expected action that the user never performed, drawn in magenta with
 * a score of 0%. The header shows a skipped icon, or an error icon and the critical error text
 * when there is one. ShowParameters then walks the grading model's matcher tree depth-first and
 * adds one row for each expected parameter. A last row shows the expected time range. One subIndex
 * counter, passed by ref, numbers all of these rows in a single flat sequence under the action's
 * index.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Grading;
using Core.Abcde.Models.ActionModels;
using Core.Abcde.Models.Grades;
using Core.Books;
using Core.ReportViewer.Document;

namespace Core.Abcde.Report.Html
{
    public static class TemplateBuilderForIncomplete
    {
        public static List<string> GenerateIncompleteAction(int index, ReportUserAction action, HtmlAbcdeCreatorResources r)
        {
            var actionTemplate = new List<string>(r.IncompleteActionTemplate);
            HtmlBuilderCommon.ReplaceAll(actionTemplate, "color", "#D1307D");
            HtmlBuilderCommon.Replace(actionTemplate, "paragraph", $"{index}.");
            var name = action.GradingModel.Reference.Name;
            var icon = "icon_Skipped";
            // When there is a critical error, the localized label and the error text are added in
            // parentheses to the reference name, and the icon switches from skipped to error.
            if (action.CriticalError.IsSome(out var error))
            {
                name = $"{name} ({TextData.Get(744)}: {error})";
                icon = "icon_Error";
            }

            HtmlBuilderCommon.Replace(actionTemplate, "icon", icon);
            HtmlBuilderCommon.Replace(actionTemplate, "name", name);
            HtmlBuilderCommon.Replace(actionTemplate, "percent", "0%");
            var subIndex = 1;
            // Top-level matchers start with an empty path. subIndex comes back as the next free
            // number, so with index 4 and three parameter rows the time row below becomes "4.4.".
            ShowParameters(actionTemplate, action.GradingModel.Reference, action.GradingModel.Matchers, new List<ParameterMatcher>(), index, ref subIndex, r);
            var timeTemplate = new List<string>(r.IncompleteParameterTemplate);
            HtmlBuilderCommon.Replace(timeTemplate, "paragraph", $"{index}.{subIndex}.");
            HtmlBuilderCommon.Replace(timeTemplate, "description", $"{TextData.Get(163)}: {action.GradingModel.TimeRangePretty()}");
            HtmlBuilderCommon.ReplaceAll(timeTemplate, "color", "#D1307D");
            HtmlBuilderCommon.Replace(timeTemplate, "correction", "");
            HtmlBuilderCommon.AppendBefore(actionTemplate, "parameters", timeTemplate);

            return actionTemplate;
        }

        private static void ShowParameters(List<string> actionTemplate, ActionModel model, List<ParameterMatcher> matchers, List<ParameterMatcher> path, int index, ref int subIndex, HtmlAbcdeCreatorResources r)
        {
            foreach (var matcher in matchers)
            {
                // For each matcher, the selections are resolved again from the model root by
                // following path. Each step picks a selection by id and then takes the nested
                // selections of the option chosen there.
                IReadOnlyCollection<SelectionModel> selections = model.Selections;
                foreach (var pathMatcher in path)
                {
                    selections = selections.First(s => s.Id == pathMatcher.Id)
                        .Options.First(o => o.Id == pathMatcher.SelectedOptionId)
                        .Selections;
                }

                // First throws InvalidOperationException if a matcher's selection id or option id
                // is not in the model, which stops the whole action from rendering.
                var selection = selections.First(p => p.Id == matcher.Id);
                var selectedOption = selection.Options.First(o => o.Id == matcher.SelectedOptionId).Name;

                var template = new List<string>(r.IncompleteParameterTemplate);
                HtmlBuilderCommon.Replace(template, "paragraph", $"{index}.{subIndex++}.");
                HtmlBuilderCommon.Replace(template, "description", $"{selection.Name}: {selectedOption}");
                HtmlBuilderCommon.Replace(template, "correction", "");
                HtmlBuilderCommon.ReplaceAll(template, "color", "#D1307D");
                HtmlBuilderCommon.AppendBefore(actionTemplate, "parameters", template);
                // Children are shown only under the option this matcher selects. The path is
                // copied, so later sibling matchers at this level still resolve through the
                // unchanged path.
                if (matcher.SelectedOptionMatchers != null)
                {
                    var pathWithThisMatcher = new List<ParameterMatcher>(path);
                    pathWithThisMatcher.Add(matcher);
                    ShowParameters(actionTemplate, model, matcher.SelectedOptionMatchers, pathWithThisMatcher, index, ref subIndex, r);
                }
            }
        }
    }
}
