/*
 * Entry points that fill one report entry for an action. A graded completed action gets its detail
 * rows and then its data request setup from the action's data snapshot. An unnecessary action gets
 * only its detail rows. Either one can end with a blank line when the caller asks for it.
 */
#region

using Core.Abcde.Grading;
using Core.Physiology.Internal.Report;
using UnityEngine;

#endregion

namespace Core.Abcde.Report.ReportEntry
{
    public static class ReportEntryBuilderForComplete
    {
        /// <summary>
        /// Builds the detail rows first, then the data requests, then the optional blank line. It
        /// returns the controller's dataRequestsRoot and rightSideRoot as a pair so the caller can
        /// place further content.
        /// </summary>
        public static (Transform, Transform) InitCompleteAbcdeAction(this ReportEntryViewController vc, ReportUserAction action,
                                                                     int                             index,
                                                                     PhysiologyReportDataCooker      dataCooker,
                                                                     bool                            addEmptyLine = false) {
            vc.DisplayGradableActionDetails(action, index, dataCooker);
            vc.SetupDataRequests(action.DataSnapshot);
            if (addEmptyLine) {
                vc.CreateEmptyLine();
            }
            return (vc.dataRequestsRoot, vc.rightSideRoot);
        }

        public static void InitUnnecessaryAbcdeAction(this ReportEntryViewController vc, ReportUserAction action, int index,
                                                      bool addEmptyLine = false) {
            vc.DisplayNonGradableActionDetails(action, index);
            if (addEmptyLine) {
                vc.CreateEmptyLine();
            }
        }
    }
}
