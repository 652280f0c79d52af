// Stand-in for UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus and DownloadStatus:
// plain stand-ins written from this program's callers.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct DownloadStatus
    {
        public bool IsDone;
    }
}
