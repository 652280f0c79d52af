using Core.Common;
using Core.ReportViewer.Document;

namespace Core.Diagnostic.Data.Report
{
    public static class AssessmentItemTypeExtensions
    {
        /// <summary>
        /// The report icon of an outcome: pass, wrong answer or skipped.
        /// </summary>
        public static IconType ToIconType(this AssessmentItemType type)
        {
            switch (type)
            {
                case AssessmentItemType.Correct:
                    return IconType.Pass;
                case AssessmentItemType.Incorrect:
                    return IconType.Wrong;
                case AssessmentItemType.Skipped:
                    return IconType.Skipped;
                default:
                    return IconType.None;
            }
        }

        /// <summary>No outcome (algorithm mode) gives the row no icon.</summary>
        public static IconType ToIconType(this Opt<AssessmentItemType> type)
            => type.IsSome(out var value) ? value.ToIconType() : IconType.None;
    }
}
