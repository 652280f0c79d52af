using System.Collections.Generic;
using System.Linq;
using Core.Books.V2.Source;

namespace Core.Diagnostic.Data
{
    /// <summary>
    /// Clears vital-sign tags and "#age period" marks from a check-up text shown in reports.
    /// </summary>
    public static class VitalSignVariablesRemover
    {
        private static readonly string[] VitalSignTags =
        {
            "<pulse translate=\"no\">", "<breath translate=\"no\">", "<bp translate=\"no\">",
            "<saturation translate=\"no\">", "<temperature translate=\"no\">"
        };

        public static string Remove(string text, IEnumerable<AgePeriodRaw> agePeriods)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            foreach (var tag in VitalSignTags)
                text = text.Replace(tag, "");

            // Longer names first, so "#AB" is removed whole rather than leaving "B" after "#A".
            foreach (var period in (agePeriods ?? Enumerable.Empty<AgePeriodRaw>())
                         .Where(p => !string.IsNullOrEmpty(p.Name)).OrderByDescending(p => p.Name.Length))
                text = text.Replace("#" + period.Name, "");

            return text;
        }
    }
}
