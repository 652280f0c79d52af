// Stand-in for UnityEngine.Networking.DownloadHandlerAudioClip: a plain stand-in written from this
// program's callers. The body is turned into an AudioClip when the request completes; data that is not
// audio of the given type ends the request with a DataProcessingError.
using System;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly string _url;
        private readonly AudioType _type;
        private AudioClip _clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            _url = url;
            _type = audioType;
        }

        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) : this(uri?.OriginalString, audioType) { }
        public AudioClip audioClip { get { return _clip; } }

        protected override void CompleteContent()
        {
            var name = System.IO.Path.GetFileNameWithoutExtension(_url ?? "");
            _clip = AudioDecoder.Decode(data, _type, name);
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return (www?.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
        }
    }
}
