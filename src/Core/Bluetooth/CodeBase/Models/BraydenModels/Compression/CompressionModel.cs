using Core.Bluetooth.CodeBase.Managers;

namespace Core.Bluetooth.CodeBase.Models.BraydenModels.Compression
{
    /// <summary>
    /// One chest compression read from the manikin: depth and residual depth after release in cm,
    /// rate in compressions per minute. Judged against the settings book when created; an empty
    /// model stands for a required compression that was never made.
    /// </summary>
    public class CompressionModel
    {
        public float Depth { get; }
        public float Frequency { get; }
        public float DecompressionDepth { get; }

        public bool IsEmpty { get; }
        public bool IsDepthCorrect { get; }
        public bool IsFrequencyCorrect { get; }
        public bool IsDecompressionCorrect { get; }

        public bool IsCorrect => !IsEmpty && IsDepthCorrect && IsFrequencyCorrect && IsDecompressionCorrect;

        public CompressionModel(float depth, float frequency, float decompressionDepth, ConfigManager config)
        {
            Depth = depth;
            Frequency = frequency;
            DecompressionDepth = decompressionDepth;

            IsDepthCorrect = depth >= config.GetParameterValue("MinDepthNorma") && depth <= config.GetParameterValue("MaxDepthNorma");
            // The first compression of a cycle has no rate yet (0), so it is not held against it.
            IsFrequencyCorrect = frequency <= 0
                || (frequency >= config.GetParameterValue("MinFrequencyNorma") && frequency <= config.GetParameterValue("MaxFrequencyNorma"));
            IsDecompressionCorrect = decompressionDepth <= config.GetParameterValue("DecompressionMaxDepth");
        }

        private CompressionModel()
        {
            IsEmpty = true;
        }

        public static CompressionModel Empty() => new CompressionModel();
    }
}
