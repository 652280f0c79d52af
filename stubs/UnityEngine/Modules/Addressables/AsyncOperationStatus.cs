// Stand-in for UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus and DownloadStatus:
// plain stand-ins written from this program's callers.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;

        public float Percent { get { return TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : (IsDone ? 1f : 0f); } }
    }
}
