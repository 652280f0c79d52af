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
    }
}
