/*
 * Builds the HTML block for one completed action: a numbered heading with before and after
 * screenshots, the overall percentage and a pass or error colour, then one row per graded
 * parameter and a final timing row. ShowParameters walks the matcher tree depth-first and numbers
 * the rows through a shared ref counter, so nested parameters are numbered flat under the action.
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
    public static class TemplateBuilderForComplete
    {
        /// <summary>
        /// index is the 1-based position among complete actions. It is both the paragraph number
        /// and, minus one, the position of this action's screenshot pair in imageBytes, which must
        /// hold a pair for each complete action in the same order.
        /// </summary>
        public static List<string> GenerateCompleteAction(int index, ReportUserAction action, List<(byte[] oldImage, byte[] newImage)> imageBytes, HtmlAbcdeCreatorResources r)
        {
            List<string> actionTemplate = new List<string>(r.CompleteActionTemplate);
            HtmlBuilderCommon.Replace(actionTemplate, "paragraph", $"{index}.");
            HtmlBuilderCommon.Replace(actionTemplate, "left_image",  System.Convert.ToBase64String(imageBytes[index - 1].oldImage));
            HtmlBuilderCommon.Replace(actionTemplate, "right_image",  System.Convert.ToBase64String(imageBytes[index - 1].newImage));
            
            // The fraction is scaled and formatted with no decimals, so 0.456 becomes "46%".
            string percentageFormatted = $"{action.GetCompletePercentageFloorZero() * 100:0}%";
            
            string colorName = "#2EABA6";
            string icon = "icon_Pass";
            string name = action.ActionSnapshot.Name;

            bool isCriticalError = false;
            if (action.CriticalError.IsSome(out string criticalError))
            {
                isCriticalError = true;
                name += $" ({TextData.Get(744)}: {criticalError})";
            }

            // Any error, a late action or a critical error turns the whole action red with the
            // error icon, even if the percentage is high.
            if ((action.Error() || action.NotInTime()) || isCriticalError)
            {
                colorName = "#D1307D";
                icon = "icon_Error";
            }

            HtmlBuilderCommon.Replace(actionTemplate, "name", name);
            HtmlBuilderCommon.ReplaceAll(actionTemplate, "color", colorName);
            HtmlBuilderCommon.Replace(actionTemplate, "total_icon", icon);
            HtmlBuilderCommon.Replace(actionTemplate, "total_percent", percentageFormatted);

            // Parameter rows start at sub-number 1. ShowParameters advances this counter through
            // ref, so the timing row gets the next free number.
            int subIndex = 1;
            
            // An empty path means the top-level matchers are looked up directly in the action's
            // own selections.
            ShowParameters(actionTemplate, action.ActionSnapshot, action.GradingModel.Matchers, new List<ParameterMatcher>(), ref index, ref subIndex, r);
            
            // The timing row is added last. For action 2 with matchers A (child B) and C, the rows
            // are 2.1 A, 2.2 B, 2.3 C and 2.4 timing.
            List<string> timeParameter = new List<string>(r.CompleteParameterTemplate);
            HtmlBuilderCommon.ReplaceAll(timeParameter, "color", action.NotInTime() ? "#D1307D" : "#2EABA6");
            string formatedTime = action.GradingModel.GetFormatedTimePercentage(!action.NotInTime());
            HtmlBuilderCommon.Replace(timeParameter, "percent", formatedTime);
            HtmlBuilderCommon.Replace(timeParameter, "paragraph", $"{index}.{subIndex}.");
            HtmlBuilderCommon.Replace(timeParameter, "icon", action.NotInTime() ? "icon_NotInTime" : "icon_Pass");
            HtmlBuilderCommon.Replace(timeParameter, "description", $"{TextData.Get(163)}: {action.TimePretty()}");
            HtmlBuilderCommon.Replace(timeParameter, "correction", string.Empty);
            HtmlBuilderCommon.AppendBefore(actionTemplate, "parameters", timeParameter);
            
            return actionTemplate;
        }

        /// <summary>
        /// path holds the matchers from the root down to the parent of matchers. It is used to find
        /// the selection list that holds each matcher's parameter and to mark a nested parameter
        /// wrong when any option above it differs from what was chosen.
        /// </summary>
        private static void ShowParameters(List<string> actionTemplate, ActionModel actionModel, List<ParameterMatcher> matchers, List<ParameterMatcher> path, ref int index, ref int subIndex, HtmlAbcdeCreatorResources r)
        {
            foreach (ParameterMatcher matcher in matchers)
            {
                IReadOnlyCollection<SelectionModel> currentModels = actionModel.Selections;
                bool isCorrect = true;
                
                // Each step follows the matcher's option to its child selections. First throws if
                // the action model has no selection or option with the matcher's id.
                foreach (ParameterMatcher pathMatcher in path)
                {
                    SelectionModel selectedOption = currentModels.First(s => s.Id == pathMatcher.Id);
                    OptionModel nextOption = selectedOption.Options.First(o => o.Id == pathMatcher.SelectedOptionId);
                    currentModels = nextOption.Selections;
                    
                    // If any of the selectionOption don't equals the selected option, the value is not correct
                    if (isCorrect && nextOption != selectedOption.SelectedOrFirstOption)
                    {
                        isCorrect = false;
                    }
                }
                // The parameter is looked up among the selections under the last option on the
                // path.
                SelectionModel parameter = currentModels.First(p => p.Id == matcher.Id);
                
                if (isCorrect && parameter.SelectedOrFirstOption.Id != matcher.SelectedOptionId)
                {
                    isCorrect = false;
                }

                List<string> template = new List<string>(r.CompleteParameterTemplate);
                // The post-increment numbers this row and moves the shared counter on for the next
                // row, including rows added in deeper calls.
                HtmlBuilderCommon.Replace(template, "paragraph", $"{index}.{subIndex++}.");
                HtmlBuilderCommon.Replace(template, "percent", matcher.GetFormatedPercentage(isCorrect));

                HtmlBuilderCommon.ReplaceAll(template, "color", isCorrect ? "#2EABA6" : "#D1307D");
                HtmlBuilderCommon.Replace(template, "icon", isCorrect ? "icon_Pass" : "icon_Error");
                HtmlBuilderCommon.Replace(template, "description", $"{parameter.Name}: {parameter.SelectedOrFirstOption.Name} {(isCorrect ? "" : ". ")}");
                // A wrong row names the option the matcher expects as the correction. A correct
                // row leaves the correction empty.
                HtmlBuilderCommon.Replace(template, "correction", isCorrect ? "" : $"{TextData.Get(477)}: {parameter.Options.First(s => s.Id == matcher.SelectedOptionId).Name}");
                HtmlBuilderCommon.AppendBefore(actionTemplate,"parameters", template);
                // A fresh copy lets the child calls extend the path without changing the list that
                // this loop's later siblings use.
                List<ParameterMatcher> newPath = new List<ParameterMatcher>(path);
                newPath.Add(matcher);
                if (matcher.SelectedOptionMatchers != null)
                    ShowParameters(actionTemplate, actionModel, matcher.SelectedOptionMatchers, newPath, ref index, ref subIndex, r);
            }
        }
    }
}
