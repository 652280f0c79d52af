namespace Core.Signals
{
    /// <summary>
    /// Values rely on declaration order, so append new popups rather than inserting.
    /// </summary>
    public enum MainMenuPopupId
    {
        Feedback,
        ScenarioDetails,
        CourseDetails,
        Debriefing,
        Announcement,
        SupportChat,
        ComplexCoursesDetails,
        FlashCardsDetails,
        FlashCardsStatistics
    }
}
