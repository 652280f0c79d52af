// Stand-in for UnityEngine.Cursor: a plain stand-in written from this program's callers (keeps its state).
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static Texture2D CurrentTexture { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { CurrentTexture = texture; }
    }
}
