// Stand-in for UnityEngine.XR.XRSettings: a plain stand-in written from this program's callers. This is the
// desktop build: no XR device is loaded.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get { return false; } set { } }
    }
}
