// Stand-in for UnityEngine.XR.XRSettings: a plain stand-in written from this program's callers. This is the
// desktop build: no XR device is loaded.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get { return false; } set { } }
        public static bool isDeviceActive { get { return false; } }
        public static string loadedDeviceName { get { return ""; } }
        public static string[] supportedDevices { get { return new string[0]; } }
        public static int eyeTextureWidth { get { return 0; } }
        public static int eyeTextureHeight { get { return 0; } }
        public static float renderViewportScale { get; set; } = 1f;
        public static float eyeTextureResolutionScale { get; set; } = 1f;
    }
}
