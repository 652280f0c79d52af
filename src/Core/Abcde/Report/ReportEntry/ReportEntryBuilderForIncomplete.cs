/*
 * Builds rows for an expected action that the user never performed. The headline uses the
 * reference action's name, "0%", a fixed color and an exclamation icon, or a cross plus the error
 * text when a critical error is set. The expected parameters follow, then a row with the allowed
 * time range instead of an actual time, then an optional blank line.
 */
#region

using System.Collections.Generic;
using Core.Abcde.Grading;
using Core.Abcde.Models.Grades;
using Core.Books;
using Core.Common;
using Core.Physiology.Internal.Report;
using UnityEngine;

#endregion

namespace Core.Abcde.Report.ReportEntry
{
    public static class ReportEntryBuilderForIncomplete
    {
        public static void InitIncompleteAbcdeAction(this ReportEntryViewController vc, ReportUserAction action, int index,
                                                     bool addEmptyLine = false) {
            // The name comes from GradingModel.Reference, because there is no performed action
            // whose snapshot could be read, unlike in the completed builders.
            var     description       = action.GradingModel.Reference.Name;
            var     icon              = ReportAttributeLineViewController.DetailIconType.Exclamation;
            if (action.CriticalError.IsSome(out var error))
            {
                description += " (" + TextData.Get(Text.Error) + ": " + error + ")";
                icon        =  ReportAttributeLineViewController.DetailIconType.Cross;
            }
            vc.CreateRowAndEmptyLine().InitDetailFull(new[] {index}, description, "0%",
                                                      new Color(0.82f, 0.19f, 0.49f),
                                                      icon);

            // Sub-indices start at 1, and ReportParameterForIncompleteAction advances paramIndex
            // by ref. The time row therefore follows the last parameter row.
            var paramIndex = 1;
            action.GradingModel.Reference.ReportParameterForIncompleteAction(action.GradingModel.Matchers,
                                                                             new List<ParameterMatcher>(),
                                                                             index, ref paramIndex, (indices, text) => {
                                                                                 vc.CreateRowAndEmptyLine().InitDetailFull(indices,
                                                                                     text, "", new Color(0.82f, 0.19f, 0.49f),
                                                                                     Opt<ReportAttributeLineViewController.DetailIconType>.None());
                                                                             });

            // Shows the expected range from TimeRangePretty, since there is no measured time.
            vc.CreateRowAndEmptyLine().InitDetailFull(new[] {index, paramIndex},
                                                      $"{TextData.Get(Text.Time)}: {action.GradingModel.TimeRangePretty()}",
                                                      "", new Color(0.82f, 0.19f, 0.49f),
                                                      Opt<ReportAttributeLineViewController.DetailIconType>.None());

            if (!addEmptyLine) return;
            vc.CreateEmptyLine();
        }
    }
}
