// Stand-in for UnityEngine.Networking.CertificateHandler: a plain stand-in written from this program's callers.
using System;

namespace UnityEngine.Networking
{
    public class CertificateHandler : IDisposable
    {

        public void Dispose() { }
    }
}
