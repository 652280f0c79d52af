/*
 * Renders a diagnostic group tree into report rows. A group gets a headline row with its rounded
 * percentage. Each item below it is handled by type: a sub-group writes its own row and then
 * recurses into its items, while an end item writes one row with its icon, the users who completed
 * it and any critical error. ScenarioState expands tags in end item names, and
 * DiagnosticReportDataCooker supplies who completed each item. Both are passed unchanged down the
 * recursion.
 */
#region

using System.Linq;
using Core.Abcde.Grading;
using Core.Abcde.Models;
using Core.Abcde.Models.Grades;
using Core.Books;
using Core.Common;
using Core.Physiology.Internal.Report;
using UnityEngine;

#endregion

namespace Core.Abcde.Report.ReportEntry
{
    public static class ReportEntryBuilderForDiagnostic
    {
        /// <summary>
        /// The color follows group.Complete, and a Percentage of 82.6 formats as "83%". The same
        /// controller is returned for chaining.
        /// </summary>
        public static ReportEntryViewController InitDiagnosticGroup(this ReportEntryViewController vc, ReportDiagnosticGroup group) {
            vc.CreateRowAndEmptyLine().InitDetailText(new[] {group.Index}, group.Name,
                                                      $"{group.Percentage:0}%", ReportEntryViewController.GetColor(group.Complete));

            return vc;
        }

        /// <summary>
        /// Only a sub-group of the exam subtype can carry a critical error. Any other sub-group
        /// shows just its name with no icon.
        /// </summary>
        static ReportEntryViewController InitDiagnosticSubGroup(this ReportEntryViewController vc,
                                                                ReportDiagnosticSubGroup     subGroup) {
            var          description = subGroup.Name;
            Opt<ReportAttributeLineViewController.DetailIconType> icon = Opt<ReportAttributeLineViewController.DetailIconType>.None();

            if (subGroup is ReportDiagnosticSubGroupForExam exam && exam.CriticalError.IsSome(out var error))
            {
                description += " (" + TextData.Get(Text.Error) + ": " + error + ")";
                icon        =  ReportAttributeLineViewController.DetailIconType.Cross;
            }
            vc.CreateRowAndEmptyLine().InitDescriptionWithIcon(subGroup.SubIndex, description, icon, Color.black);

            return vc;
        }

        /// <summary>
        /// Completing users are shown only when the item is done or in error and the data cooker
        /// has an entry for its hash. They are joined with ", ", so X and Y give "X, Y".
        /// </summary>
        static ReportEntryViewController InitDiagnosticEndItem(this ReportEntryViewController vc,
                                                               ReportDiagnosticEndItem       item,
                                                               ScenarioState                 scenarioState,
                                                               DiagnosticReportDataCooker    dataCooker) {
            var description   = scenarioState.FormatTags(item.Name);
            var completedUsers = "";
            if (((item.IsDone || item.IsError) && dataCooker.CompletedByUsers.TryGetValue(item.GenerateHash(), out var cu)))
            {
                var list = cu.ToList();
                for (var i = 0; i < list.Count; i++)
                {
                    var user = list[i];
                    completedUsers += i == list.Count - 1 ? user : user + ", ";
                }
                description += ". " + TextData.Get(Text.CompletedByUsers) + ": " + completedUsers;
            }

            // A critical error replaces the item's own icon with a cross and appends the error
            // text to the description.
            var icon = item.Icon;
            if (item.CriticalError.IsSome(out var error))
            {
                description += " (" + TextData.Get(Text.Error) + ": " + error + ")";
                icon        =  ReportAttributeLineViewController.DetailIconType.Cross;
            }
            vc.CreateRowAndEmptyLine().InitDetailIcon(item.SubIndex, description, icon);

            return vc;
        }

        /// <summary>
        /// Dispatches on the item's runtime type. An item that is neither a sub-group nor an end
        /// item throws, so any new subtype needs its own branch here.
        /// </summary>
        public static ReportEntryViewController SetupDiagnosticGroupItem(this ReportEntryViewController vc,
                                                                         ReportDiagnosticGroupItem    item,
                                                                         ScenarioState                scenarioState,
                                                                         DiagnosticReportDataCooker   dataCooker) {
            if (item is ReportDiagnosticSubGroup subGroup) {
                return vc.SetupDiagnosticSubGroup(subGroup, scenarioState, dataCooker);
            }

            if (item is ReportDiagnosticEndItem physReportElementModel) {
                return vc.SetupDiagnosticEndItem(physReportElementModel, scenarioState, dataCooker);
            }

            throw new System.Exception("Unknown group item subtype");
        }

        /// <summary>
        /// Writes the sub-group row before its children, so rows come out depth first. Every helper
        /// returns the vc it was given, so resultVc is always that same controller, even when the
        /// group has no items.
        /// </summary>
        static ReportEntryViewController SetupDiagnosticSubGroup(this ReportEntryViewController vc,
                                                                 ReportDiagnosticSubGroup     group,
                                                                 ScenarioState                scenarioState,
                                                                 DiagnosticReportDataCooker   dataCooker) {
            var resultVc = vc.InitDiagnosticSubGroup(group);

            foreach (var item in group.Items) {
                resultVc = vc.SetupDiagnosticGroupItem(item, scenarioState, dataCooker);
            }

            return resultVc;
        }

        static ReportEntryViewController SetupDiagnosticEndItem(this ReportEntryViewController vc,
                                                                ReportDiagnosticEndItem      endItem,
                                                                ScenarioState                scenarioState,
                                                                DiagnosticReportDataCooker   dataCooker) {
            var resultVc = vc.InitDiagnosticEndItem(endItem, scenarioState, dataCooker);
            return resultVc;
        }
    }
}
