namespace Core.Diagnostic.Data.Report
{
    /// <summary>
    /// Values may be persisted as integers; keep the numbers stable.
    /// </summary>
    public enum AssessmentItemType
    {
        Correct = 0,
        Incorrect = 1,
        Skipped = 2
    }
}
