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

        public static bool IsCompletedSuccessfully(this UniTaskStatus status) => status == UniTaskStatus.Succeeded;

        public static bool IsCanceled(this UniTaskStatus status) => status == UniTaskStatus.Canceled;

        public static bool IsFaulted(this UniTaskStatus status) => status == UniTaskStatus.Faulted;
    }
}
