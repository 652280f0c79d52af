namespace Core.Signals
{
    /// <summary>
    /// Reordering members shifts their int values, which affects anything that stores them as
    /// numbers.
    /// </summary>
    public enum MainMenuModuleId
    {
        ScenarioSelector,
        LibrarySelector,
        Olympiad,
        Profile,
        Settings,
        Inventory,
        ComplexCoursesSelector,
        FlashCardsSelector,
        Multiplayer,
        WebRtc
    }
}
