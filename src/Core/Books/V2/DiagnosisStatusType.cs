namespace Core.Books.V2
{
    /// <summary>
    /// Типы группировок для статусов диагнозов расставленных в проверках
    /// </summary>
    public enum DiagnosisStatusType
    {
        /// <summary>
        /// Zero means no grouping.
        /// </summary>
        None = 0,
        Diseases = 1,
        Syndroms = 2,

        // The same values under the names other parts of the program use.
        DiseaseCodes = Diseases,
        Syndromes = Syndroms,
        Systems = Syndroms
    }
}
