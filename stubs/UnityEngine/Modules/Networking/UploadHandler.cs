// Stand-in for UnityEngine.Networking.UploadHandler: a plain stand-in written from this program's
// callers.
using System;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler : IDisposable
    {
        public string contentType { get; set; }
        public byte[] data { get { return GetData(); } }

        protected virtual byte[] GetData() { return null; }

        public virtual void Dispose() { }
    }
}
