namespace Core.Books
{
    /// <summary>
    /// Keys of the texts of the physiology report. Each is the number under which the HTML report reads
    /// the same text: 163 before a time, 477 before the optimum or correct answer, 478 for a question
    /// left unanswered.
    /// </summary>
    public static class Keys
    {
        public const string Session_Report_Menu_Item_Time = "163";
        public const string Common_OptimumScore = "477";
        public const string Session_Report_Question_Your_Reply = "478";
    }
}
