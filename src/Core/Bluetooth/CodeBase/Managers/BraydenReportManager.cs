/*
 * Builds the text for one compression or breath: one line per measure, and each line that fails
 * its norm is wrapped in a Unity rich-text color tag. An empty reading gives an empty string.
 */
using System;
using System.Globalization;
using System.Text;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Breath;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Compression;

namespace Core.Bluetooth.CodeBase.Managers
{
    /// <summary>
    /// Report texts of single compressions and breaths: each measure with its value, marked red
    /// when it misses its norm.
    /// </summary>
    public static class BraydenReportManager
    {
        /// <summary>
        /// Hex color without the leading '#'; Measure adds it.
        /// </summary>
        private const string WrongColor = "D0307E";

        public static string GetCompressionAnswerDescription(FullCompressionModel fullCompression)
        {
            var c = fullCompression.Compression;
            if (c.IsEmpty)
            {
                return string.Empty;
            }

            var text = new StringBuilder();
            text.Append(Measure("Depth", c.Depth, "cm", c.IsDepthCorrect));
            // The rate line is left out unless the frequency is positive.
            if (c.Frequency > 0)
            {
                text.Append(Environment.NewLine).Append(Measure("Rate", c.Frequency, "/min", c.IsFrequencyCorrect));
            }
            text.Append(Environment.NewLine).Append(Measure("Recoil", c.DecompressionDepth, "cm", c.IsDecompressionCorrect));
            return text.ToString();
        }

        public static string GetBreatheAnswerDescription(FullBreatheModel fullBreathe)
        {
            var b = fullBreathe.Inhalation;
            if (b.IsEmpty)
            {
                return string.Empty;
            }

            return Measure("Volume", b.Volume, "ml", b.IsVolumeCorrect)
                   + Environment.NewLine
                   + Measure("Duration", b.Duration, "s", b.IsDurationCorrect);
        }

        private static string Measure(string title, float value, string unit, bool isCorrect)
        {
            // With invariant culture and "0.#", a value of 5 gives "Depth: 5 cm" and 5.24 gives
            // "Depth: 5.2 cm".
            var line = $"{title}: {value.ToString("0.#", CultureInfo.InvariantCulture)} {unit}";
            // Wrong values become e.g. "<color=#D0307E>Depth: 5 cm</color>".
            return isCorrect ? line : $"<color=#{WrongColor}>{line}</color>";
        }
    }
}
