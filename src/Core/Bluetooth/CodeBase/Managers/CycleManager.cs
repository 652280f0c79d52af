/*
 * Creates cycles with the configured quotas and sums up recorded cycles. CalculateCycleResults
 * fills one CycleResultModel per measure type. It takes the title, unit and norm range from
 * ConfigManager, then adds each non-empty reading's value and correctness. BleController asks for
 * one model per enum value when it captures the cycle pictures.
 */
using Core.Bluetooth.CodeBase.Models.BraydenModels.Cycle;
using Core.Bluetooth.CodeBase.Models.Report.Models;
using Core.Books;

namespace Core.Bluetooth.CodeBase.Managers
{
    /// <summary>
    /// Sums up recorded CPR cycles: one result model per measure, and the cycle headings.
    /// </summary>
    public class CycleManager
    {
        private readonly ConfigManager _config;

        public CycleManager(ConfigManager config)
        {
            _config = config;
        }

        /// <summary>
        /// The config values are cast to int, so 30.9 becomes 30; an unknown id gives 0.
        /// </summary>
        public BraydenCycle CreateCycle()
        {
            return new BraydenCycle(
                (int)_config.GetParameterValue("CycleRequiredCompressionsCount"),
                (int)_config.GetParameterValue("CycleRequiredVentilationsCount"));
        }

        public CycleResultModel CalculateCycleResults(CycleResultType type, BraydenCycle cycle)
        {
            // Only Type is set here; the switch adds the rest.
            var model = new CycleResultModel { Type = type };

            // A type not handled below returns a model with only Type set.
            switch (type)
            {
                case CycleResultType.CompressionDepth:
                    Fill(model, "Compression depth", "cm", "MinDepthNorma", "MaxDepthNorma");
                    foreach (var c in cycle.FullCompressionModels.Values)
                    {
                        // Empty compressions are skipped, so they count neither in Values nor in
                        // TotalCount.
                        if (c.Compression.IsEmpty) continue;
                        Add(model, c.Compression.Depth, c.Compression.IsDepthCorrect);
                    }
                    break;
                case CycleResultType.CompressionFrequency:
                    Fill(model, "Compression rate", "/min", "MinFrequencyNorma", "MaxFrequencyNorma");
                    foreach (var c in cycle.FullCompressionModels.Values)
                    {
                        // Rate counts only positive frequencies, so its TotalCount can be lower
                        // than the depth count for the same cycle.
                        if (c.Compression.IsEmpty || c.Compression.Frequency <= 0) continue;
                        Add(model, c.Compression.Frequency, c.Compression.IsFrequencyCorrect);
                    }
                    break;
                case CycleResultType.CompressionDecompression:
                    // Recoil has no configured lower bound; its range is 0 to
                    // DecompressionMaxDepth.
                    model.Title = "Chest recoil";
                    model.Unit = "cm";
                    model.MinNorma = 0;
                    model.MaxNorma = _config.GetParameterValue("DecompressionMaxDepth");
                    foreach (var c in cycle.FullCompressionModels.Values)
                    {
                        if (c.Compression.IsEmpty) continue;
                        Add(model, c.Compression.DecompressionDepth, c.Compression.IsDecompressionCorrect);
                    }
                    break;
                case CycleResultType.VentilationVolume:
                    Fill(model, "Ventilation volume", "ml", "CapacityMinNorma", "CapacityMaxNorma");
                    // Breath measures are taken from FullBreatheModels, again skipping empty
                    // readings.
                    foreach (var b in cycle.FullBreatheModels.Values)
                    {
                        if (b.Inhalation.IsEmpty) continue;
                        Add(model, b.Inhalation.Volume, b.Inhalation.IsVolumeCorrect);
                    }
                    break;
                case CycleResultType.VentilationDuration:
                    Fill(model, "Inhalation duration", "s", "InhalationDurationMinNorma", "InhalationDurationMaxNorma");
                    foreach (var b in cycle.FullBreatheModels.Values)
                    {
                        if (b.Inhalation.IsEmpty) continue;
                        Add(model, b.Inhalation.Duration, b.Inhalation.IsDurationCorrect);
                    }
                    break;
            }

            return model;
        }

        /// <summary>
        /// Heading of the cycle with the given 0-based index, e.g. "Cycle 2"; for the report in
        /// capitals.
        /// </summary>
        public static string GetCycleDescriptionByIndex(int index, bool forReport)
        {
            // The index is shown 1-based after the word from TextData entry 543, so index 1 is
            // shown as 2.
            var text = $"{TextData.Get(543)} {index + 1}";
            // ToUpper uses the current culture.
            return forReport ? text.ToUpper() : text;
        }

        private void Fill(CycleResultModel model, string title, string unit, string minId, string maxId)
        {
            model.Title = title;
            model.Unit = unit;
            // GetParameterValue gives 0 for an unknown id, so a missing norm becomes 0.
            model.MinNorma = _config.GetParameterValue(minId);
            model.MaxNorma = _config.GetParameterValue(maxId);
        }

        private static void Add(CycleResultModel model, float value, bool isCorrect)
        {
            // Values keep their visit order. CorrectCount never exceeds TotalCount; e.g. three
            // values with two correct give 2 of 3.
            model.Values.Add(value);
            model.TotalCount++;
            if (isCorrect)
            {
                model.CorrectCount++;
            }
        }
    }
}
