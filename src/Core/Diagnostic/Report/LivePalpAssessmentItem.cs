using Core.Diagnostic.Data.Report;

namespace Core.Diagnostic.Report
{
    /// <summary>
    /// The live-palpation line of a report: the statistics text shown beside the screenshot.
    /// </summary>
    public class LivePalpAssessmentItem : AssessmentItem
    {
        public readonly string StatsText;

        public LivePalpAssessmentItem(string statsText) : base(statsText, AssessmentItemType.Correct)
        {
            StatsText = statsText;
        }
    }
}
