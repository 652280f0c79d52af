/*
 * Algorithm view of the diagnostic tree. It walks the tree depth first, like the graded diagnostic
 * builder, but every group, sub-group and end item becomes a plain black text row. Rows show only
 * the name, with no percentage, icon, users or error. No scenario state or data cooker is used, so
 * end item names appear as stored, without tag expansion.
 */
#region

using Core.Abcde.Grading;
using Core.Physiology.Internal.Report;
using UnityEngine;

#endregion

namespace Core.Abcde.Report.ReportEntry
{
    public static class ReportEntryBuilderForDiagnosticAlgo
    {
        /// <summary>
        /// The top group builds a one-element index from group.Index. Sub-groups and end items pass
        /// their own SubIndex as the row index.
        /// </summary>
        public static ReportEntryViewController InitDiagnosticGroupAlgo(this ReportEntryViewController vc,
                                                                        ReportDiagnosticGroup          group) {
            vc.CreateRowAndEmptyLine().InitDetailText(new[] {group.Index}, group.Name, "", Color.black);

            return vc;
        }

        static ReportEntryViewController InitDiagnosticSubGroupAlgo(this ReportEntryViewController vc,
                                                                    ReportDiagnosticSubGroup      subGroup) {
            vc.CreateRowAndEmptyLine().InitDetailText(subGroup.SubIndex, subGroup.Name, "", Color.black);
            return vc;
        }

        static ReportEntryViewController InitDiagnosticEndItemAlgo(this ReportEntryViewController vc,
                                                                   ReportDiagnosticEndItem       item) {
            vc.CreateRowAndEmptyLine().InitDetailText(item.SubIndex, item.Name, "", Color.black);
            return vc;
        }

        /// <summary>
        /// Throws for any item that is neither a sub-group nor an end item.
        /// </summary>
        public static ReportEntryViewController SetupDiagnosticGroupItemAlgo(this ReportEntryViewController vc,
                                                                             ReportDiagnosticGroupItem     item) {
            if (item is ReportDiagnosticSubGroup subGroup) {
                return vc.SetupDiagnosticSubGroupAlgo(subGroup);
            }

            if (item is ReportDiagnosticEndItem physReportElementModel) {
                return vc.SetupDiagnosticEndItemAlgo(physReportElementModel);
            }

            throw new System.Exception("Unknown group item subtype");
        }

        /// <summary>
        /// The sub-group row comes before its children. The method returns vc in every case because
        /// each helper returns the controller it was given.
        /// </summary>
        static ReportEntryViewController SetupDiagnosticSubGroupAlgo(this ReportEntryViewController vc,
                                                                     ReportDiagnosticSubGroup      group) {
            var resultVc = vc.InitDiagnosticSubGroupAlgo(group);

            foreach (var item in group.Items) {
                resultVc = vc.SetupDiagnosticGroupItemAlgo(item);
            }

            return resultVc;
        }

        static ReportEntryViewController SetupDiagnosticEndItemAlgo(this ReportEntryViewController vc,
                                                                    ReportDiagnosticEndItem       endItem) {
            var resultVc = vc.InitDiagnosticEndItemAlgo(endItem);
            return resultVc;
        }
    }
}
