// Stand-in for UnityEngine.Microphone: a plain stand-in written from this program's callers. One device,
// which hears the samples of <UNITY_STANDIN_DATA>/Microphone.wav (read by AudioDecoder, its channels mixed,
// at the recording's rate) from the start of each recording, and silence where there is none or after its
// end. A recording's clip fills on the simulated clock: each frame of PlayerLoopRunner writes a frame's
// worth of samples.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class Microphone
    {
        internal const string Device = "Stand-in microphone";
        internal const int Frequency = 16000;

        private static AudioClip _clip;
        private static bool _loop;
        private static Take _take;

        static Microphone()
        {
            PlayerLoopRunner.EarlyUpdate += Fill;
        }

        public static string[] devices { get { return new[] { Device }; } }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            _clip = AudioClip.Create(Device, lengthSec * frequency, 1, frequency, false);
            _loop = loop;
            _take = new Take(frequency);
            return _clip;
        }

        public static void End(string deviceName) { _take = null; }
        public static bool IsRecording(string deviceName) { return _take != null; }
        public static int GetPosition(string deviceName) { return _take == null ? 0 : (int)(_take.Taken % _clip.samples); }

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = Frequency;
            maxFreq = Frequency;
        }

        // A clip that doesn't loop stops the recording once it is full.
        private static void Fill()
        {
            if (_take == null) return;
            var at = _take.Taken;
            var block = _take.Next();
            if (!_loop) Array.Resize(ref block, (int)Math.Min(block.Length, _clip.samples - at));
            if (block.Length > 0) _clip.SetData(block, (int)(at % _clip.samples));
            if (!_loop && _take.Taken >= _clip.samples) _take = null;
        }

        // What the device hears over one recording at a rate, a frame at a time.
        internal sealed class Take
        {
            private readonly float[] _heard;
            private readonly int _rate;
            private double _seconds;

            public long Taken { get; private set; }

            public Take(int rate)
            {
                _rate = rate;
                _heard = Heard(rate);
            }

            // The samples heard during the frame that has just run.
            public float[] Next()
            {
                _seconds += PlayerLoopRunner.FrameDuration;
                var block = new float[(long)(_seconds * _rate) - Taken];
                for (var i = 0; i < block.Length; i++, Taken++) block[i] = Taken < _heard.Length ? _heard[Taken] : 0f;
                return block;
            }

            // The WAV's samples at the rate (each the mean of its channels at the nearest earlier point); none
            // without the file.
            private static float[] Heard(int rate)
            {
                var file = Path.Combine(Path.GetDirectoryName(Application.dataPath), "Microphone.wav");
                if (!File.Exists(file)) return new float[0];
                var wav = AudioDecoder.Decode(File.ReadAllBytes(file), AudioType.WAV, "Microphone");
                var data = new float[wav.samples * wav.channels];
                wav.GetData(data, 0);
                var heard = new float[(long)wav.samples * rate / wav.frequency];
                for (var i = 0; i < heard.Length; i++)
                    for (var c = 0; c < wav.channels; c++)
                        heard[i] += data[(long)i * wav.frequency / rate * wav.channels + c] / wav.channels;
                return heard;
            }
        }
    }
}
