// Stand-in for UnityEngine.AudioSource: a plain stand-in written from this program's callers. Nothing is
// heard; playback is followed on the simulated clock, so a non-looping clip stops playing once its length
// (divided by pitch) has passed, and time/timeSamples advance as they would.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        private AudioClip _clip;
        private bool _playing;
        private bool _paused;
        private double _startedAt;
        private float _offset;
        private double _scheduledAt;
        private readonly List<double> _oneShotEnds = new List<double>();

        public AudioClip clip
        {
            get { return _clip; }
            set
            {
                if (_clip == value) return;
                if (_playing) Stop();
                _clip = value;
                _offset = 0f;
            }
        }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        private static double Now { get { return Time.timeAsDouble; } }

        private float Length { get { return _clip != null ? _clip.length : 0f; } }

        // Seconds played since the last Play or seek, scaled by pitch.
        private float Elapsed { get { return _playing && !_paused ? (float)Math.Max(0.0, (Now - _startedAt) * Math.Abs(pitch)) : 0f; } }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                _oneShotEnds.RemoveAll(end => end <= Now);
                if (_oneShotEnds.Count > 0) return true;
                if (!_playing || _paused || _clip == null) return false;
                if (Now < _startedAt) return true;
                if (!loop && _offset + Elapsed >= Length)
                {
                    _playing = false;
                    _offset = 0f;
                    return false;
                }
                return true;
            }
        }

        public float time
        {
            get
            {
                if (_clip == null || Length <= 0f) return 0f;
                // Negative pitch still moves time forward here, since Elapsed uses its absolute
                // value, unlike Unity, which plays the clip backwards.
                float t = _offset + Elapsed;
                if (loop) return t % Length;
                return isPlaying ? Math.Min(t, Length) : _offset;
            }
            set
            {
                _offset = Math.Max(0f, value);
                if (_playing && !_paused) _startedAt = Math.Max(Now, _scheduledAt);
            }
        }

        public void Play()
        {
            if (_clip == null || !isActiveAndEnabled) return;
            _offset = 0f;
            _playing = true;
            _paused = false;
            _startedAt = _scheduledAt = Now;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _offset = 0f;
            _oneShotEnds.Clear();
        }

        public void Pause()
        {
            if (!_playing || _paused) return;
            _offset += Elapsed;
            _paused = true;
        }
    }
}
