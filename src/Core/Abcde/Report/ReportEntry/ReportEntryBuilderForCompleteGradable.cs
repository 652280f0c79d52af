/*
 * Builds the detail rows for a completed, gradable action. The first is a headline row with the
 * name, the users who completed it, any critical error, a score percentage and an icon. Then come
 * the graded parameter rows, then a time row. Numbering is nested: the headline uses [index], and
 * the parameter rows get their indices from ReportParameterForCompleteAction starting at sub-index
 * 1. The time row uses whatever sub-index that call leaves in paramIndex.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Grading;
using Core.Abcde.Models.Grades;
using Core.Books;
using Core.Physiology.Internal.Report;

#endregion

namespace Core.Abcde.Report.ReportEntry
{
    public static class ReportEntryBuilderForCompleteGradable
    {
        public static void DisplayGradableActionDetails(this ReportEntryViewController vc, ReportUserAction action, int index,
                                                        PhysiologyReportDataCooker dataCooker) {
            var          description      = action.ActionSnapshot.Name;
            var completedUsers = "";
            // Completed users are looked up by the action's hash, and with no entry the
            // description stays just the name. Users are joined with ", " and no trailing
            // separator, so [A, B, C] gives "A, B, C".
            if (dataCooker.CompletedByUsers.TryGetValue(action.GenerateHash(), out var cu)) {
                var list = cu.ToList();
                for (var i = 0; i < list.Count; i++)
                {
                    var user = list[i];
                    completedUsers += i == list.Count - 1 ? user : user + ", ";
                }
                description    += ". " + TextData.Get(Text.CompletedByUsers) + ": " + completedUsers;
            }

            var iconType = ReportAttributeLineViewController.DetailIconType.Tick;
            // Icon priority: a critical error comes first and also appends its text to the
            // description. Next, Error() gives a cross without text, then NotInTime() gives a
            // clock, and otherwise the icon is a tick. Only a tick gets the positive color.
            if (action.CriticalError.IsSome(out var error))
            {
                iconType    =  ReportAttributeLineViewController.DetailIconType.Cross;
                description += " (" + TextData.Get(Text.Error) + ": " + error + ")";
            }
            else if (action.Error()) iconType = ReportAttributeLineViewController.DetailIconType.Cross;
            else if (action.NotInTime()) iconType = ReportAttributeLineViewController.DetailIconType.Clock;

            // The percentage is multiplied by 100 and formatted with no decimals, so 0.756 becomes
            // 75.6 and shows as "76%".
            vc.CreateRowAndEmptyLine().InitDetailFull(new[] {index}, description,
                                                      $"{action.GetCompletePercentageFloorZero() * 100:0}%",
                                                      ReportEntryViewController.GetColor(iconType == ReportAttributeLineViewController.DetailIconType.Tick),
                                                      iconType);

            // paramIndex is passed by ref, so the parameter walk advances it and the time row
            // below takes the next free sub-index.
            var paramIndex = 1;
            action.ActionSnapshot.ReportParameterForCompleteAction(action.GradingModel.Matchers, new List<ParameterMatcher>(),
                                                                   index, ref paramIndex,
                                                                   (indices, text, percentage, color, icon) => {
                                                                       vc.CreateRowAndEmptyLine().InitDetailFull(indices,
                                                                           text, percentage, color, icon);
                                                                   });

            // SelfTimeInRange sets the percentage text, the color and the icon together, with a
            // tick when in range and a clock otherwise.
            vc.CreateRowAndEmptyLine().InitDetailFull(new[] {index, paramIndex},
                                                      $"{TextData.Get(Text.Time)}: {action.TimePretty()}",
                                                      action.GradingModel.GetFormatedTimePercentage(action.SelfTimeInRange()),
                                                      ReportEntryViewController.GetColor(action.SelfTimeInRange()),
                                                      action.SelfTimeInRange()
                                                          ? ReportAttributeLineViewController.DetailIconType.Tick
                                                          : ReportAttributeLineViewController.DetailIconType.Clock);
        }
    }
}
