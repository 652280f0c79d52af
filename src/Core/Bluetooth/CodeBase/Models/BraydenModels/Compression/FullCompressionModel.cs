namespace Core.Bluetooth.CodeBase.Models.BraydenModels.Compression
{
    /// <summary>
    /// A compression with its 1-based number in the cycle.
    /// </summary>
    public class FullCompressionModel
    {
        public int Index { get; }
        public CompressionModel Compression { get; }

        public FullCompressionModel(int index, CompressionModel compression)
        {
            Index = index;
            Compression = compression;
        }
    }
}
