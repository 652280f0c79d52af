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

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool bypassEffects { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float reverbZoneMix { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }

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

        public int timeSamples
        {
            get { return _clip == null ? 0 : (int)(time * _clip.frequency); }
            set { time = _clip == null || _clip.frequency == 0 ? 0f : (float)value / _clip.frequency; }
        }

        public void Play()
        {
            if (_clip == null || !isActiveAndEnabled) return;
            _offset = 0f;
            _playing = true;
            _paused = false;
            _startedAt = _scheduledAt = Now;
        }

        public void Play(ulong delay) { PlayDelayed(_clip != null && _clip.frequency > 0 ? (float)delay / 44100f : 0f); }

        public void PlayDelayed(float delay)
        {
            Play();
            if (_playing) _startedAt = _scheduledAt = Now + Math.Max(0f, delay);
        }

        public void PlayScheduled(double time) { PlayDelayed((float)(time - AudioSettings.dspTime)); }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            _oneShotEnds.Add(Now + clip.length / Math.Max(0.01f, Math.Abs(pitch)));
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _offset = 0f;
            _oneShotEnds.Clear();
        }

        public void Stop(bool stopOneShots)
        {
            var shots = new List<double>(_oneShotEnds);
            Stop();
            if (!stopOneShots) _oneShotEnds.AddRange(shots);
        }

        public void Pause()
        {
            if (!_playing || _paused) return;
            _offset += Elapsed;
            _paused = true;
        }

        public void UnPause()
        {
            if (!_paused) return;
            _paused = false;
            _startedAt = Now;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }

        public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }
}
