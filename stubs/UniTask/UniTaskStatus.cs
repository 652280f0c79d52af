// Stand-in for UniTask's UniTaskStatus: a plain stand-in written from this program's callers.
namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus
    {
        Pending = 0,
        Succeeded = 1,
        Faulted = 2,
        Canceled = 3
    }

    public static class UniTaskStatusExtensions
    {
        public static bool IsCompleted(this UniTaskStatus status) => status != UniTaskStatus.Pending;
    }
}
