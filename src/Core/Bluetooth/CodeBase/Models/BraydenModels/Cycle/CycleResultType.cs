namespace Core.Bluetooth.CodeBase.Models.BraydenModels.Cycle
{
    /// <summary>
    /// The measures a CPR cycle is summed up by, one result model each.
    /// </summary>
    public enum CycleResultType
    {
        CompressionDepth,
        CompressionFrequency,
        CompressionDecompression,
        VentilationVolume,
        VentilationDuration
    }
}
