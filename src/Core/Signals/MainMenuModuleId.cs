/*
 * Names the main menu modules by int value: the ten members from ScenarioSelector to WebRtc take 0
 * to 9 by position, and each later member is an alias that shares one of those values, so several
 * names reach the same module.
 */
namespace Core.Signals
{
    /// <summary>
    /// Reordering members shifts their int values, which affects anything that stores them as
    /// numbers.
    /// </summary>
    public enum MainMenuModuleId
    {
        /// <summary>
        /// ScenarioSelector is 0, so default(MainMenuModuleId) means this module.
        /// </summary>
        ScenarioSelector,
        LibrarySelector,
        Olympiad,
        Profile,
        Settings,
        Inventory,
        ComplexCoursesSelector,
        FlashCardsSelector,
        Multiplayer,
        WebRtc,

        // Other names the program uses for the same modules.
        Account = Profile,
        /// <summary>
        /// Aliases equal their targets, so a switch cannot have case labels for both, and ToString
        /// on a shared value may return any of its names.
        /// </summary>
        ComplexCourses = ComplexCoursesSelector,
        ComplexCourseSelector = ComplexCoursesSelector,
        ComplexCourseSelectModule = ComplexCoursesSelector,
        CaseCourse = ComplexCoursesSelector,
        NewCoursePassing = ComplexCoursesSelector,
        CourseTestResult = ComplexCoursesSelector,
        OperationSummaryShow = ComplexCoursesSelector,
        Flashcards = FlashCardsSelector,
        FLASHCARDS = FlashCardsSelector,
        RensaVoLibrary = LibrarySelector,
        CasePreview = LibrarySelector,
        Home = ScenarioSelector,
        Selector = ScenarioSelector,
        Scenario = ScenarioSelector,
        ScenarioDetail = ScenarioSelector,
        ScenarioSelectModule = ScenarioSelector,
        CaseSelectorShow = ScenarioSelector,
        Training = ScenarioSelector,
        Evaluation = ScenarioSelector,
        TutorialModuleSelector = ScenarioSelector,
        Rating = Olympiad,
        Playlist = Olympiad
    }
}
