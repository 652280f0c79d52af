namespace Core.Bluetooth.CodeBase.Models.MonitorDataModels
{
    /// <summary>What the CPR monitor shows while cycles are recorded.</summary>
    public class MonitorData
    {
        public int CycleIndex;
        public int CyclesCount;
        public int CompressionsDone;
        public int RequiredCompressions;
        public int BreathsDone;
        public int RequiredBreaths;
        public float LastDepth;
        public float LastFrequency;
        public float LastVolume;
    }
}
