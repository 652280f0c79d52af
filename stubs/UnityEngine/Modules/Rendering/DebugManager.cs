// Stand-in for UnityEngine.Rendering.DebugManager: a plain stand-in written from this program's callers.
// No debug UI exists here; the setting is kept.
namespace UnityEngine.Rendering
{
    public sealed class DebugManager
    {
        public static DebugManager instance { get; } = new DebugManager();

        public bool enableRuntimeUI { get; set; } = true;
    }
}
