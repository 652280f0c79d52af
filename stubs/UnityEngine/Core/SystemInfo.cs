// Stand-in for UnityEngine.SystemInfo: a plain stand-in written from this program's callers.
// Answers from the machine the stand-in runs on where .NET can tell.
using System;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {

        public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
    }
}
