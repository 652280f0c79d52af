namespace Core.Diagnostic.Data.Report
{
    /// <summary>
    /// Values may be persisted as integers; keep the numbers stable.
    /// </summary>
    public enum AssessmentItemType
    {
        Correct = 0,
        Incorrect = 1,
        Skipped = 2,

        // The builders of each scenario name the three outcomes in their own words; every name
        // below is one of the three values above.
        Pass = Correct,
        Completed = Correct,
        Done = Correct,
        NormalAnswer = Correct,
        WrongAnswer = Incorrect,
        Wrong = Incorrect,
        Overappointed = Incorrect,
        OverAppointed = Incorrect,
        Done_Additional = Incorrect,
        OptimalAnswer = Incorrect,
        Fail = Skipped,
        Missed = Skipped,
        MissedEntry = Skipped,
        Missing = Skipped,
        Mistaken = Skipped,
        MissedAnswer = Skipped
    }
}
