namespace Core.Books
{
    /// <summary>Keys of the manipulation texts, looked up under their names.</summary>
    public static class TextRepo
    {
        public const string CHEMISTRY_CHECKING = nameof(CHEMISTRY_CHECKING);
        public const string RETRY_COUNT = nameof(RETRY_COUNT);
    }
}
