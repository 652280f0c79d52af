/*
 * Builds the detail rows for an action counted as unnecessary. The headline row holds the action
 * name and any critical error, the fixed text "-5%", the non-positive color and a cross icon. It
 * is followed by rows for the action's own selections and then a time row. These selection and
 * time rows have no percentage and no icon, and they share one fixed color.
 */
#region

using Core.Abcde.Grading;
using Core.Abcde.Models.ActionModels;
using Core.Books;
using Core.Common;
using Core.Physiology.Internal.Report;
using UnityEngine;

#endregion

namespace Core.Abcde.Report.ReportEntry
{
    public static class ReportEntryBuilderForCompleteNonGradable
    {
        public static void DisplayNonGradableActionDetails(this ReportEntryViewController vc, ReportUserAction action, int index) {
            var description = action.ActionSnapshot.Name;
            // Only a critical error changes the headline text, and the icon stays a cross either
            // way.
            if (action.CriticalError.IsSome(out var error)) description += " (" + TextData.Get(Text.Error) + ": " + error + ")";
            vc.CreateRowAndEmptyLine().InitDetailFull(new[] {index}, description,
                                                      "-5%",
                                                      ReportEntryViewController.GetColor(false),
                                                      ReportAttributeLineViewController.DetailIconType.Cross);

            // Sub-indices start at 1, and ReportParameterForUnnecessaryAction advances paramIndex
            // through the ref. The time row at the end therefore takes the number after the last
            // selection row.
            var paramIndex = 1;

            ActionModel.ReportParameterForUnnecessaryAction(action.ActionSnapshot.Selections, index, ref paramIndex,
                                                            (indices, text) => {
                                                                vc.CreateRowAndEmptyLine().InitDetailFull(indices,
                                                                    text, "", new Color(0.82f, 0.19f, 0.49f),
                                                                    Opt<ReportAttributeLineViewController.DetailIconType>.None());
                                                            });

            vc.CreateRowAndEmptyLine().InitDetailFull(new[] {index, paramIndex},
                                                      $"{TextData.Get(Text.Time)}: {action.TimePretty()}",
                                                      "", new Color(0.82f, 0.19f, 0.49f),
                                                      Opt<ReportAttributeLineViewController.DetailIconType>.None());
        }
    }
}
