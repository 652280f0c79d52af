// Stand-in for UnityEngine.Networking.UploadHandlerRaw: a plain stand-in written from this program's callers.
// It holds the request body bytes.
using System;

namespace UnityEngine.Networking
{
    public sealed class UploadHandlerRaw : UploadHandler
    {
        private readonly byte[] _data;

        public UploadHandlerRaw(byte[] data)
        {
            _data = data ?? Array.Empty<byte>();
        }

        protected override byte[] GetData() { return _data; }
    }
}
