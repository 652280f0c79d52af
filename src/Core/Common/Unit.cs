namespace Core.Common
{
    /// <summary>
    /// The one value of a type that carries nothing (for Opt&lt;Unit&gt; and the like).
    /// </summary>
    public readonly struct Unit
    {
        public static readonly Unit Value = default;

        public override string ToString() => "()";
    }
}
