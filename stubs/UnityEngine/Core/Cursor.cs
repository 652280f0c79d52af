// Stand-in for UnityEngine.Cursor: a plain stand-in written from this program's callers (keeps its state).
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
