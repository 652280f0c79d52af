/*
 * Maps a check-up node to the grading action category it belongs to, or returns no value when none
 * applies. TriggerCheckUpType classifies a check-up that triggers an action, using its own id, its
 * ancestry and its first child. SelectedCheckUpType classifies a check-up that was picked, and
 * also consults its parent. Both run ordered checks where the first match wins, so reordering them
 * changes which category an id that fits several rules receives.
 */
using System.Linq;
using Core.Abcde.Diagnostic;
using Core.Books.V2;
using Core.Common;

namespace Core.Abcde.Grading
{
    public static class CheckTableActionType
    {
        public enum Type
        {
            Complaint,
            PhysicalExamPoint,
            Research,
            ShowImageOnce,
            Simple,
            PhysicalExam,
            PupillaryPhotoreaction,
        }

        /// <summary>
        /// The pupillary root is tested first, so it is never classified by ancestry or by its
        /// children; the complaint subtree is tested next and overrides the venous-access and
        /// physical-exam checks below.
        /// </summary>
        public static Opt<Type> TriggerCheckUpType(CheckUpRef checkUp, DbRef dbRef, Status status)
        {
            if (checkUp.Id == Status.PupillaryPhotoreactionRootId)
            {
                return Type.PupillaryPhotoreaction;
            }
            if (checkUp.IsDescendantOf(Status.ComplaintRootCheckUpId, dbRef))
            {
                return Type.Complaint;
            }
            if (checkUp.Id == Status.VenousAccessProvisionCheckUpRootID)
            {
                return Type.Simple;
            }
            if (Status.PhysicalExamRootIds.Contains(checkUp.Id))
            {
                return Type.PhysicalExamPoint;
            }
            // Requires more than one child; a single-child node falls through to the child checks
            // below, where it can still become Research through its child's ancestry.
            if (checkUp.Children.Count > 1 && checkUp.IsDescendantOf(status.ResearchRootCheckUpIds, dbRef))
            {
                return Type.Research;
            }

            // Only the first child is inspected: for example, a node whose first child is the
            // ShowMonitorBp check-up yields Simple, while a first child with any unlisted id
            // yields no value.
            var childCheckUp = checkUp.Children.FirstOrDefault();
            if (childCheckUp != null)
            {
                if (childCheckUp.IsDescendantOf(status.ResearchRootCheckUpIds, dbRef))
                {
                    return Type.Research;
                }
                switch(childCheckUp.IdInt)
                {
                    case Status.CheckUpNameToId.ShowImageOnce:
                        return Type.ShowImageOnce;
                    case Status.CheckUpNameToId.ShowMonitorSaturation:
                    case Status.CheckUpNameToId.ShowMonitorBp:
                    case Status.CheckUpNameToId.ShowMonitorEcg:
                    case Status.CheckUpNameToId.DisplayMonitorTemp:
                    case Status.CheckUpNameToId.ShowMonitorRr:
                        return Type.Simple;
                }
            }
            return Opt.None;
        }
        public static Opt<Type> SelectedCheckUpType(CheckUpRef checkUp, DbRef dbRef, Status status)
        {
            if (checkUp.IsDescendantOf(Status.ComplaintRootCheckUpId, dbRef))
            {
                return Type.Complaint;
            }
            // The root test runs before the descendant test, so a physical-exam root id always
            // gives PhysicalExam and only nodes beneath a root give PhysicalExamPoint.
            if (Status.PhysicalExamRootIds.Contains(checkUp.Id))
            {
                return Type.PhysicalExam;
            }
            if (checkUp.IsDescendantOf(Status.PhysicalExamRootIds, dbRef))
            {
                return Type.PhysicalExamPoint;
            }
            // Assumes every check-up reaching this point has a parent id present in CheckUpsById;
            // complaint and physical-exam nodes have already returned before the lookup.
            var parentCheckUp = dbRef.CheckUpsRef.CheckUpsById[checkUp.ParentId.Unwrap()];

            if (parentCheckUp.Id == Status.PupillaryPhotoreactionRootId)
            {
                return Type.PupillaryPhotoreaction;
            }
            if (parentCheckUp.IdInt == Status.CheckUpNameToId.ShowImageOnce)
            {
                return Type.ShowImageOnce;
            }
            if (checkUp.IsDescendantOf(status.ResearchRootCheckUpIds, dbRef))
            {
                return Type.Research;
            }
            if (checkUp.Id == Status.TermometryResearchRootId)
            {
                return Type.Research;
            }
            if (checkUp.Id == Status.VenousAccessProvisionCheckUpRootID)
            {
                return Type.Simple;
            }
            // Only a node with exactly one child can become Simple through a monitor child; nodes
            // with zero or several children give no value here.
            if (checkUp.Children.Count != 1)
            {
                return Opt.None;
            }

            var childCheckUp = checkUp.Children.FirstOrDefault();
            if (childCheckUp != null)
            {
                switch (childCheckUp.IdInt)
                {
                    case Status.CheckUpNameToId.ShowMonitorSaturation:
                    case Status.CheckUpNameToId.ShowMonitorBp:
                    case Status.CheckUpNameToId.ShowMonitorEcg:
                    case Status.CheckUpNameToId.DisplayMonitorTemp:
                    case Status.CheckUpNameToId.ShowMonitorRr:
                        return Type.Simple;
                }
            }
            return Opt.None;
        }
    }
}
