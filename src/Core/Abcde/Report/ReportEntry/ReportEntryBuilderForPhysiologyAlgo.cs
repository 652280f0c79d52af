/*
 * Algorithm view of an expected action. It writes a black row with the reference name, then one
 * row per matched parameter, walking nested option selections recursively. A time-range row and an
 * optional blank line come last. One sub-index counter passed by ref numbers every parameter row
 * at every depth.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Grading;
using Core.Abcde.Models;
using Core.Abcde.Models.ActionModels;
using Core.Abcde.Models.Grades;
using Core.Books;
using Core.Physiology.Internal.Report;
using UnityEngine;

#endregion

namespace Core.Abcde.Report.ReportEntry
{
    public static class ReportEntryBuilderForPhysiologyAlgo
    {
        public static void InitAlgoAction(this ReportEntryViewController vc, ReportUserAction action, int index,
                                          bool addEmptyLine = false) {
            vc.CreateRowAndEmptyLine().InitDetailText(new[] {index}, action.GradingModel.Reference.Name, "",
                                                      Color.black);

            var paramIndex = 1;
            vc.ShowParameters(action.GradingModel.Reference, action.GradingModel.Matchers, new List<ParameterMatcher>(),
                              ref index, ref paramIndex);

            vc.CreateRowAndEmptyLine().InitDetailText(new[] {index, paramIndex},
                                                      $"{TextData.Get(Text.Time)}: {action.GradingModel.TimeRangePretty()}", "",
                                                      Color.black);

            if (!addEmptyLine) return;
            vc.CreateEmptyLine();
        }

        /// <summary>
        /// Walks the matcher tree depth first. path holds the matchers already chosen above this
        /// level. For each matcher, the selections are narrowed along path, taking the selection by
        /// Id and then the option by SelectedOptionId, to reach the current parameter and its
        /// chosen option. First throws when an Id is not in the model. Children are visited right
        /// after their parent row with a copied path, so sibling matchers keep the shorter path.
        /// </summary>
        static void ShowParameters(this ReportEntryViewController vc, ActionModel model,
                                   List<ParameterMatcher> matchers,
                                   List<ParameterMatcher> path, ref int index, ref int subIndex) {
            foreach (var matcher in matchers) {
                var selections = model.Selections;

                foreach (var pathMatcher in path)
                    selections = selections.First(s => s.Id == pathMatcher.Id).Options
                        .First(o => o.Id == pathMatcher.SelectedOptionId).Selections;

                var currentParam = selections.First(p => p.Id == matcher.Id);
                var chosenOption = currentParam.Options.First(o => o.Id == matcher.SelectedOptionId);

                // subIndex++ numbers rows consecutively across depths. A parent at 1 with two
                // children yields 1, 2 and 3, and the time row in InitAlgoAction then takes 4.
                vc.CreateRowAndEmptyLine().InitDetailText(new[] {index, subIndex++}, currentParam.Name + ": " + chosenOption.Name, "",
                                                          Color.black);

                if (matcher.SelectedOptionMatchers != null)
                {
                    var newPath = new List<ParameterMatcher>(path);
                    newPath.Add(matcher);
                    vc.ShowParameters(model, matcher.SelectedOptionMatchers, newPath, ref index, ref subIndex);
                }
            }
        }
    }
}
