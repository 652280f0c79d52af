/*
 * Reads Val from an optional UnitData, giving an empty string when no value is present.
 */
namespace Core.Books.V2.Source
{
    public static class UniDataExtensions
    {
        public static string GetUnitDataValue(this Common.Opt<UnitData> opt)
        {
            if (!opt.IsSome(out var unit))
                return string.Empty;

            return unit.Val;
        }
    }
}
