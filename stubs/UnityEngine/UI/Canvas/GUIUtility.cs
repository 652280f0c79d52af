// Stand-in for UnityEngine.GUIUtility (the clipboard part): a plain stand-in written from this program's callers.
// The clipboard is kept in memory for the process.
namespace UnityEngine
{
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }
}
