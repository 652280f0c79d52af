using System.Collections.Generic;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Breath;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Breath.Inhalation;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Compression;

namespace Core.Bluetooth.CodeBase.Models.BraydenModels.Cycle
{
    /// <summary>
    /// One CPR cycle (compressions then breaths) as recorded from the manikin. Keys are the
    /// 1-based numbers of the compressions and breaths in the cycle.
    /// </summary>
    public class BraydenCycle
    {
        public readonly Dictionary<int, FullCompressionModel> FullCompressionModels = new();
        public readonly Dictionary<int, FullBreatheModel> FullBreatheModels = new();

        public int RequiredCompressionsCount { get; }
        public int RequiredVentilationsCount { get; }

        public BraydenCycle(int requiredCompressionsCount, int requiredVentilationsCount)
        {
            RequiredCompressionsCount = requiredCompressionsCount;
            RequiredVentilationsCount = requiredVentilationsCount;
        }

        public bool IsCompressionsDone => FullCompressionModels.Count >= RequiredCompressionsCount;
        public bool IsVentilationsDone => FullBreatheModels.Count >= RequiredVentilationsCount;

        public FullCompressionModel AddCompression(CompressionModel compression)
        {
            var full = new FullCompressionModel(FullCompressionModels.Count + 1, compression);
            FullCompressionModels[full.Index] = full;
            return full;
        }

        public FullBreatheModel AddBreath(InhalationModel inhalation)
        {
            var full = new FullBreatheModel(FullBreatheModels.Count + 1, inhalation);
            FullBreatheModels[full.Index] = full;
            return full;
        }

        /// <summary>
        /// Adds empty compressions and breaths up to the required counts, so missed ones show in
        /// the report as not done.
        /// </summary>
        public void FillCycleIfNeeded()
        {
            for (var i = 1; i <= RequiredCompressionsCount; i++)
            {
                if (!FullCompressionModels.ContainsKey(i))
                {
                    FullCompressionModels[i] = new FullCompressionModel(i, CompressionModel.Empty());
                }
            }

            for (var i = 1; i <= RequiredVentilationsCount; i++)
            {
                if (!FullBreatheModels.ContainsKey(i))
                {
                    FullBreatheModels[i] = new FullBreatheModel(i, InhalationModel.Empty());
                }
            }
        }
    }
}
