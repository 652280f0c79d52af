/*
 * Numbers the main-menu popups a signal can name, with aliases sharing their values.
 */
namespace Core.Signals
{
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
        FlashCardsStatistics,

        // Other names the program uses for the same popups.
        ScenarioPopup = ScenarioDetails,
        LibrarySelector = CourseDetails,
        DebriefingExam = Debriefing,
        News = Announcement,
        Help = SupportChat,
        /// <summary>
        /// Help, Chat and SupportChat all equal 5, so they compare equal and ToString may print any
        /// of them.
        /// </summary>
        Chat = SupportChat,
        ComplexCourseDetail = ComplexCoursesDetails
    }
}
