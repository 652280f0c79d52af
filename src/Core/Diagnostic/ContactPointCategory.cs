namespace Core.Diagnostic
{
    /// <summary>
    /// The contact-point sets of the book's age periods (AgePeriod.ContactPointCategory): adult
    /// bodies use the adult points, every other category the child points.
    /// </summary>
    public static class ContactPointCategory
    {
        public const int Adult = 1;
        public const int Child = 2;
    }
}
