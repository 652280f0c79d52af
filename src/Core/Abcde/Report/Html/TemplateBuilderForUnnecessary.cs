/*
 * Builds the HTML rows for an action that the user performed but that was not expected, drawn in
 * magenta with an error icon and a fixed total of -5%. Its parameters come from the action
 * snapshot, not from a grading model. ShowParameters goes through each selection and recurses into
 * the nested selections of the selected or first option. One subIndex counter numbers all rows in
 * order, and a last row reports the action's time.
 */
using System.Collections.Generic;
using Core.Abcde.Grading;
using Core.Abcde.Models.ActionModels;
using Core.Books;
using Core.ReportViewer.Document;

namespace Core.Abcde.Report.Html
{
    public static class TemplateBuilderForUnnecessary
    {
        public static List<string> GenerateUnnecessaryAction(int index, ReportUserAction action, HtmlAbcdeCreatorResources r)
        {
            var actionTemplate = new List<string>(r.UnnecessaryActionTemplate);
            HtmlBuilderCommon.Replace(actionTemplate, "paragraph", $"{index}.");
            var name = action.ActionSnapshot.Name;
            // Only the name text changes on a critical error; the icon and the penalty stay the
            // same.
            if (action.CriticalError.IsSome(out var error))
            {
                name = $"{name} ({TextData.Get(744)}: {error})";
            }

            HtmlBuilderCommon.Replace(actionTemplate, "name", name);
            HtmlBuilderCommon.ReplaceAll(actionTemplate, "color", "#D1307D");
            HtmlBuilderCommon.Replace(actionTemplate, "total_icon", "icon_Error");
            HtmlBuilderCommon.Replace(actionTemplate, "total_percent", "-5%");
            var subIndex = 1;
            // After this returns, subIndex is one past the last parameter row, and the time row
            // takes that number.
            ShowParameters(actionTemplate, action.ActionSnapshot.Selections, ref index, ref subIndex, r);
            var timeTemplate = new List<string>(r.UnnecessaryParameterTemplate);
            HtmlBuilderCommon.ReplaceAll(timeTemplate, "color", "#D1307D");
            HtmlBuilderCommon.Replace(timeTemplate, "percent", "");
            HtmlBuilderCommon.Replace(timeTemplate, "paragraph", $"{index}.{subIndex}.");
            HtmlBuilderCommon.Replace(timeTemplate, "description", $"{TextData.Get(163)}: {action.TimePretty()}");
            HtmlBuilderCommon.Replace(timeTemplate, "correction", "");
            HtmlBuilderCommon.AppendBefore(actionTemplate, "parameters", timeTemplate);

            return actionTemplate;
        }

        private static void ShowParameters(List<string> actionTemplate, IEnumerable<SelectionModel> selections, ref int index, ref int subIndex, HtmlAbcdeCreatorResources r)
        {
            foreach (var selection in selections)
            {
                var template = new List<string>(r.UnnecessaryParameterTemplate);
                // The post-increment numbers this row and moves the counter on, so nested rows
                // continue the same sequence. For example, a selection with one nested selection
                // gives 3.1. and 3.2., and the next sibling gets 3.3.
                HtmlBuilderCommon.Replace(template, "paragraph", $"{index}.{subIndex++}.");
                HtmlBuilderCommon.Replace(template, "percent", "");
                HtmlBuilderCommon.ReplaceAll(template, "color", "#D1307D");
                HtmlBuilderCommon.Replace(template, "description", $"{selection.Name}: {selection.SelectedOrFirstOption.Name}");
                HtmlBuilderCommon.Replace(template, "correction", "");
                HtmlBuilderCommon.AppendBefore(actionTemplate, "parameters", template);
                // Recursion is depth-first through the selected or first option; an empty
                // selections collection ends it.
                ShowParameters(actionTemplate, selection.SelectedOrFirstOption.Selections, ref index, ref subIndex, r);
            }
        }
    }
}
