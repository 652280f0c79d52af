namespace Core.Abcde.Report.ReportEntry
{
    /// <summary>
    /// Keys of the texts in the report rows built here (declared in this namespace so that they win over
    /// the Core.Books.Text data class). Time and the question texts are the numbers under which the
    /// physiology report reads the same texts; Error and CompletedByUsers are looked up under their names.
    /// </summary>
    public static class Text
    {
        public const string Time = "163";
        public const string ScenarioReport_QuestionResponse = "478";
        public const string ScenarioReport_QuestionResponse_CorrectAnswer = "477";
        public const string Error = nameof(Error);
        public const string CompletedByUsers = nameof(CompletedByUsers);
    }
}
