// Stand-ins for UnityEngine.Video.VideoClip and the video enums (VideoSource, VideoRenderMode,
// VideoAudioOutputMode, VideoAspectRatio, VideoTimeReference, VideoTimeUpdateMode): plain stand-ins written
// from this program's callers.
namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }

    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }

    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }

    public enum VideoTimeReference { Freerun = 0, InternalTime = 1, ExternalTime = 2 }

    public enum VideoTimeUpdateMode { DSPTime = 0, GameTime = 1, UnscaledGameTime = 2 }

    public sealed class VideoClip : Object
    {
        public string originalPath { get; internal set; }
        public double length { get { return frameRate > 0 ? frameCount / frameRate : 0; } }
        public ulong frameCount { get; internal set; }
        public double frameRate { get; internal set; }
        public uint width { get; internal set; }
        public uint height { get; internal set; }
        public ushort audioTrackCount { get; internal set; }
    }
}
