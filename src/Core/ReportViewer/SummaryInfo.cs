/*
 * Plain data holder that pairs summary text fields with a color string and an integer.
 */
namespace Core.ReportViewer
{
    public class SummaryInfo
    {
        public string title1;
        public string grade2;
        public string color4;
        public int    grade7;
    }
}
