// Stand-in for UnityEngine.Networking.DownloadHandlerBuffer: a plain stand-in written from this program's
// callers. Keeps the whole body in memory.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
