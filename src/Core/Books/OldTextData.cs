namespace Core.Books
{
    /// <summary>
    /// Named keys of the earlier text table, read through TextData. Specializations is the same text that
    /// the selectors read as number 64; the diagnosis headings are looked up under their names.
    /// </summary>
    public static class OldTextData
    {
        public static class Key
        {
            public const string Specializations = "64";
            public const string Diagnosis_Underlying = nameof(Diagnosis_Underlying);
            public const string Diagnosis_Concomitant = nameof(Diagnosis_Concomitant);
            public const string Diagnosis_Background = nameof(Diagnosis_Background);
            public const string Diagnosis_Complication = nameof(Diagnosis_Complication);
        }
    }
}
