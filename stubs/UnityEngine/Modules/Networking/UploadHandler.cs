// Stand-in for UnityEngine.Networking.UploadHandler and UploadHandlerRaw: plain stand-ins written from this
// program's callers. They hold the request body.
using System;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler : IDisposable
    {
        public string contentType { get; set; }
        public float progress { get; internal set; }
        public byte[] data { get { return GetData(); } }

        protected virtual byte[] GetData() { return null; }

        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        private readonly byte[] _data;

        public UploadHandlerRaw(byte[] data)
        {
            _data = data ?? Array.Empty<byte>();
        }

        public UploadHandlerRaw(byte[] data, bool transferOwnership) : this(data) { }

        protected override byte[] GetData() { return _data; }
    }
}
