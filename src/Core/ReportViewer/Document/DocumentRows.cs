/*
 * Plain data containers for report content. Three row kinds implement IDocumentRow and carry a
 * header, a text line with an icon and a timing flag, or screenshot bytes with stats text; a
 * separate summary record sits alongside them.
 */
namespace Core.ReportViewer.Document
{
    public class DocumentRowHeader : IDocumentRow
    {
        public string Title;
        public string GradeText;
        public string PercentColorCode;
    }
    
    public class DocumentRowText : IDocumentRow
    {
        public string   Description;
        public IconType IconType;
        public bool     NotInTime;
    }
    
    public class DocumentRowLivePalp : IDocumentRow
    {
        public byte[] ScreenshotBytes;
        public string StatsText;
    }

    public class DocumentRowSummary
    {
        public string title1;
        public string gradeText2;
        public int grade5;
    }
}
