/*
 * Turns a group's required actions into report rows, leaving optional actions out. Checks run in a
 * fixed order: a self-check wrong-order flag yields NotInTime even for an unperformed or mistaken
 * action. After that come not performed, then a recorded mistake, then in or out of order.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.ReportViewer;

namespace Modules.Type3.Estimate.Report
{
    public class ReportGroup
    {
        public string GroupName;
        public List<ReportAction> ReportActions;

        public ReportGroup(Group source)
        {
            GroupName = source.Name;
            ReportActions = new List<ReportAction>();
            
            source.RequiredActions.ToList().ForEach(action =>
            {
                if (action.PerformedInWrongOrderOverrideInSelfcheckMode)
                    ReportActions.Add(ReportAction.NotInTime(action));
                else if (!action.Performed)
                    ReportActions.Add(ReportAction.NotCompleted(action));
                else if (action.MistakeHandler.MistakeWasMade)
                    ReportActions.Add(ReportAction.Error(action));
                else
                    ReportActions.Add(action.PerformedInOrder ? ReportAction.Completed(action) : ReportAction.NotInTime(action));
            });
        }
    }
}
