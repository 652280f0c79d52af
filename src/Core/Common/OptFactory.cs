namespace Core.Common
{
    /// <summary>
    /// Opt values whose type comes from the context: Opt.None, Opt.Some(value).
    /// </summary>
    public static class Opt
    {
        public static OptNone None => default;

        public static Opt<T> Some<T>(T value) => Opt<T>.Some(value);
    }
}
