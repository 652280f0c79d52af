namespace Core.Books
{
    /// <summary>
    /// Keys of the texts in the head of a scenario report. The titles, start and duration are the
    /// numbers under which the other reports read them; totalResult is looked up under its name.
    /// </summary>
    public static class ScenarioTextType
    {
        public const string wordReport = "289";
        public const string wordAlgorithm = "610";
        public const string wordBeginning = "136";
        public const string wordDuration = "351";
        public const string totalResult = nameof(totalResult);
    }
}
