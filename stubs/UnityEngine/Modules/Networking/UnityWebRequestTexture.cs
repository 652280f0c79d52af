// Stand-in for UnityEngine.Networking.UnityWebRequestTexture: a plain stand-in written from this program's
// callers.
using System;

namespace UnityEngine.Networking
{
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }

        public static UnityWebRequest GetTexture(Uri uri) { return GetTexture(uri?.OriginalString, false); }
    }
}
