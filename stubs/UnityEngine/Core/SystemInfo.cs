// Stand-in for UnityEngine.SystemInfo: a plain stand-in written from this program's callers.
// Answers from the machine the stand-in runs on where .NET can tell.
using System;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceUniqueIdentifier { get { return Hash128.Compute(Environment.MachineName).ToString(); } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
    }
}
