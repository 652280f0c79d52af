namespace Core.Communication.Processing
{
    /// <summary>
    /// Levels of the check table's actions: level 0 is a section heading, not an action to evaluate.
    /// </summary>
    public static class ActionLevel
    {
        public const int None = 0;
    }
}
