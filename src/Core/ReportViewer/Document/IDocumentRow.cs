namespace Core.ReportViewer.Document
{
    /// <summary>
    /// A row of the printable report's detailed part: a header, a text line or a live-palpation
    /// picture; the HTML creator renders each by its kind.
    /// </summary>
    public interface IDocumentRow
    {
    }
}
