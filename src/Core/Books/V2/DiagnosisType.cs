namespace Core.Books.V2
{
    /// <summary>
    /// Содержит в себе статусы для синдромов и болезней для логики в тестах
    /// </summary>
    public enum DiagnosisType
    {
        /// <summary>
        /// Zero means the diagnosis type is not set.
        /// </summary>
        Unknown = 0,
        Underlying = 1,
        Concomitant = 2,
        Background = 3,
        Complication = 4,

        // The same values under the names other parts of the program use.
        None = Unknown,
        Unspecified = Unknown,
        MainDisease = Underlying,
        UnderlyingDisease = Underlying,
        Disease = Underlying,
        ConcomitantDisease = Concomitant,
        Comorbidity = Concomitant,
        BackgroundDisease = Background,
        ComplicationOfTheUnderlyingDisease = Complication
    }
}
