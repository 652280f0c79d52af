// Stand-ins for UnityEngine.Networking.UnityWebRequestMultimedia and UnityWebRequestTexture: plain
// stand-ins written from this program's callers.
using System;

namespace UnityEngine.Networking
{
    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        }

        public static UnityWebRequest GetAudioClip(Uri uri, AudioType audioType) { return GetAudioClip(uri?.OriginalString, audioType); }
    }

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
