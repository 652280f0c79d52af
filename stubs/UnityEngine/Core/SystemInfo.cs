// Stand-in for UnityEngine.SystemInfo: a plain stand-in written from this program's callers.
// Answers from the machine the stand-in runs on where .NET can tell.
using System;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }
    public enum BatteryStatus { Unknown, Charging, Discharging, NotCharging, Full }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceUniqueIdentifier { get { return Environment.MachineName.GetHashCode().ToString("x8"); } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static OperatingSystemFamily operatingSystemFamily
        {
            get { return OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows : OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other; }
        }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static int graphicsMemorySize { get { return 0; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return ""; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsVibration { get { return false; } }
        public static bool supportsAudio { get { return false; } }
        public static float batteryLevel { get { return -1f; } }
        public static BatteryStatus batteryStatus { get { return BatteryStatus.Unknown; } }
    }
}
