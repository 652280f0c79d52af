// Stand-in for UnityEngine.Video.VideoPlayer: a plain stand-in written from this program's callers. Nothing
// is drawn or heard. Prepare reads the file's headers (size, frame rate, length; see VideoFileInfo) and
// reports prepareCompleted or errorReceived on a later frame; playback then follows the simulated clock,
// raising started, frameReady, seekCompleted and loopPointReached on the main thread as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        private static readonly List<VideoPlayer> Active = new List<VideoPlayer>();

        static VideoPlayer()
        {
            PlayerLoopRunner.Update += TickAll;
        }

        private string _url;
        private VideoClip _clip;
        private double _time;
        private bool _preparing, _playWhenPrepared, _startPending, _seekPending;
        private readonly Dictionary<ushort, float> _volumes = new Dictionary<ushort, float>();
        private readonly Dictionary<ushort, bool> _mutes = new Dictionary<ushort, bool>();

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public string url { get { return _url; } set { _url = value; Unprepare(); } }
        public bool isLooping { get; set; }
        public bool sendFrameReadyEvents { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public RenderTexture targetTexture { get; set; }
        public VideoTimeUpdateMode timeUpdateMode { get; set; } = VideoTimeUpdateMode.GameTime;
        public ushort audioTrackCount { get; private set; }
        public uint width { get; private set; }
        public uint height { get; private set; }
        public float frameRate { get; private set; }
        public ulong frameCount { get; private set; }
        public double length { get { return frameRate > 0 ? frameCount / (double)frameRate : 0; } }

        public double time
        {
            get { return _time; }
            set
            {
                _time = Math.Max(0, length > 0 ? Math.Min(value, length) : value);
                _seekPending = true;
                Track();
            }
        }

        public long frame
        {
            get { return (long)Math.Floor(_time * frameRate + 1e-6); }
            set { time = frameRate > 0 ? value / (double)frameRate : 0; }
        }

        private void Unprepare()
        {
            isPrepared = false;
            isPlaying = false;
            isPaused = false;
            _preparing = false;
            _time = 0;
        }

        private void Track()
        {
            if (!Active.Contains(this)) Active.Add(this);
        }

        public void Prepare()
        {
            if (isPrepared || _preparing) return;
            _preparing = true;
            Track();
        }

        public void Play()
        {
            if (!isPrepared)
            {
                _playWhenPrepared = true;
                Prepare();
                return;
            }
            if (isPlaying) return;
            if (!isPaused) _startPending = true;
            isPlaying = true;
            isPaused = false;
            Track();
        }

        public void Pause()
        {
            if (!isPrepared) Prepare();
            isPlaying = false;
            isPaused = true;
        }

        public void Stop()
        {
            Unprepare();
            _playWhenPrepared = false;
            _startPending = false;
        }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { _volumes[trackIndex] = Mathf.Clamp01(volume); }
        public void SetDirectAudioMute(ushort trackIndex, bool mute) { _mutes[trackIndex] = mute; }

        private static void TickAll()
        {
            foreach (var player in Active.ToArray())
            {
                if (player == null)
                {
                    Active.Remove(player);
                    continue;
                }
                if (!player.Tick()) Active.Remove(player);
            }
        }

        // One frame of the player; false when it has nothing more to do until called again.
        private bool Tick()
        {
            if (_preparing)
            {
                _preparing = false;
                if (!Load(out var error))
                {
                    _playWhenPrepared = false;
                    errorReceived?.Invoke(this, error);
                    return false;
                }
                isPrepared = true;
                prepareCompleted?.Invoke(this);
                if (_playWhenPrepared)
                {
                    _playWhenPrepared = false;
                    Play();
                }
                return true;
            }
            if (_seekPending)
            {
                _seekPending = false;
                seekCompleted?.Invoke(this);
                if (sendFrameReadyEvents && isPrepared) frameReady?.Invoke(this, frame);
            }
            if (!isPlaying || !isActiveAndEnabled) return isPlaying;
            if (_startPending)
            {
                _startPending = false;
                started?.Invoke(this);
                if (sendFrameReadyEvents) frameReady?.Invoke(this, frame);
                return true;
            }
            _time += (timeUpdateMode == VideoTimeUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime) * playbackSpeed;
            if (length > 0 && _time >= length)
            {
                loopPointReached?.Invoke(this);
                if (isLooping) _time %= length;
                else
                {
                    _time = length;
                    isPlaying = false;
                    return false;
                }
            }
            if (sendFrameReadyEvents) frameReady?.Invoke(this, frame);
            return true;
        }

        private bool Load(out string error)
        {
            error = null;
            if (source == VideoSource.VideoClip)
            {
                if (_clip == null)
                {
                    error = "VideoPlayer has no clip to play";
                    return false;
                }
                Apply(_clip.width, _clip.height, _clip.frameCount, _clip.frameRate, _clip.audioTrackCount);
                return true;
            }
            var path = _url;
            if (string.IsNullOrEmpty(path))
            {
                error = "VideoPlayer cannot play url : empty url";
                return false;
            }
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = new Uri(path).LocalPath;
            else if (path.Contains("://"))
            {
                error = "VideoPlayer cannot play url : " + _url + " (only local files can be read here)";
                return false;
            }
            var info = VideoFileInfo.Read(path, out error);
            if (info == null) return false;
            Apply(info.Width, info.Height, info.FrameCount, info.FrameRate, info.AudioTracks);
            return true;
        }

        private void Apply(uint w, uint h, ulong frames, double rate, ushort audioTracks)
        {
            width = w;
            height = h;
            frameCount = frames;
            frameRate = (float)rate;
            audioTrackCount = audioTracks;
        }
    }
}
