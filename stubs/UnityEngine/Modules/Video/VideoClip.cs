// Stand-ins for UnityEngine.Video.VideoClip and the video enums (VideoSource,
// VideoTimeUpdateMode): plain stand-ins written
// from this program's callers.
namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }

    public enum VideoTimeUpdateMode { DSPTime = 0, GameTime = 1, UnscaledGameTime = 2 }

    public sealed class VideoClip : Object
    {
        public ulong frameCount { get; internal set; }
        public double frameRate { get; internal set; }
        public uint width { get; internal set; }
        public uint height { get; internal set; }
        public ushort audioTrackCount { get; internal set; }
    }
}
