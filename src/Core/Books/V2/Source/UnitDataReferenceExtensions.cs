/*
 * Formats an optional UnitDataReference for display: the norm for the patient's sex, a min and max
 * range, and the unit name. Each method returns an empty string when the option holds no value.
 */
using Core.Common;

namespace Core.Books.V2.Source
{
    public static class UnitDataReferenceExtensions
    {
        /// <summary>
        /// Returns the female or male norm string exactly as stored.
        /// </summary>
        public static string GetReferenceNorm(this Opt<UnitDataReference> opt, bool patientIsFemale)
        {
            if (!opt.IsSome(out var reference))
                return string.Empty;

            return patientIsFemale ? reference.FemaleNormVal : reference.MaleNormVal;
        }

        /// <summary>
        /// Each sex collapses to one value when min equals max, otherwise it becomes "min - max".
        /// Comparison is ordinal string equality, so "5" and "5.0" count as different. For example,
        /// male 4/6 and female 4/4 give "4 - 6" and "4", each followed by a localized label.
        /// </summary>
        public static string GetReferenceMinMax(this Opt<UnitDataReference> opt)
        {
            if (!opt.IsSome(out var reference))
                return string.Empty;

            var maleString = reference.MaleMinVal == reference.MaleMaxVal
                ? reference.MaleMinVal
                : $"{reference.MaleMinVal} - {reference.MaleMaxVal}";
            var femaleString = reference.FemaleMinVal == reference.FemaleMaxVal
                ? reference.FemaleMinVal
                : $"{reference.FemaleMinVal} - {reference.FemaleMaxVal}";

            //если по женщинам и мужчинам норма не отличается, то выводим ее без указания пола:
            if (femaleString == maleString)
            {
                return femaleString;
            }

            return $"{maleString} ({TextData.Get(172)}), {femaleString} ({TextData.Get(173)})";
        }

        /// <summary>
        /// Returns the resolved unit name, which is empty when its id was not found at
        /// construction.
        /// </summary>
        public static string GetReferenceUnitName(this Opt<UnitDataReference> opt)
        {
            if (!opt.IsSome(out var reference))
                return string.Empty;

            return reference.UnitName;
        }
    }
}
