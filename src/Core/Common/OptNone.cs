namespace Core.Common
{
    /// <summary>
    /// The None of any Opt&lt;T&gt; (Opt.None), converting to the Opt the context asks for.
    /// </summary>
    public readonly struct OptNone
    {
    }
}
