/*
 * Declares the row kinds and icon kinds for report rows; every extra IconType name equals one of
 * six base icons.
 */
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
        // Names the module reports use for the same icons.
        Completed = Pass, Mistakes = Wrong, WrongAnswer = Wrong, NotCompleted = Skipped,
        /// <summary>
        /// Aliases share values, so a switch cannot tell Empty from None.
        /// </summary>
        NotInTimeLimited = NotInTime, Empty = None, TitleHint = None, Warning = Action,
        DoneIcon = Pass, WrongIcon = Wrong, NotDoneIcon = Skipped, ChecklistItem = Action,
    }
}
