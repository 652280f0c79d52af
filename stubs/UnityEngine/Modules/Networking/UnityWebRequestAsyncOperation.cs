// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation: a plain stand-in written from this
// program's callers. Completed on the main thread by its request when the response has arrived.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        internal void Complete()
        {
            SetDone();
        }
    }
}
