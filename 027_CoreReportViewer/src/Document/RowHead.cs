namespace Core.ReportViewer.Document
{
    public enum RowType
    {
        RowTitle,
        RowText,
    }
    
    public enum IconType
    {
        Pass,
        Wrong,
        Skipped,
        NotInTime,
        None,
        Action,
    }
}
