// Stand-in for UnityEngine.AudioClip: a plain stand-in written from this program's callers. A clip is an
// interleaved float sample buffer with its channel count and frequency.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        private float[] _data = new float[0];
        private PCMReaderCallback _reader;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public AudioClipLoadType loadType { get; private set; } = AudioClipLoadType.DecompressOnLoad;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (name == null) throw new NullReferenceException();
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            var clip = new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[(long)lengthSamples * channels],
                _reader = pcmreadercallback,
                loadType = stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad,
            };
            if (pcmreadercallback != null && !stream)
            {
                pcmsetpositioncallback?.Invoke(0);
                // Here the reader is called once, with the whole sample buffer, whereas Unity
                // calls it repeatedly with smaller chunks.
                pcmreadercallback(clip._data);
            }
            return clip;
        }

        // Reads data.Length interleaved values from offsetSamples on, wrapping round the end of the clip.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (channels <= 0 || _data.Length == 0) return false;
            if (_reader != null && loadType == AudioClipLoadType.Streaming)
            {
                _reader(data);
                return true;
            }
            int start = (int)((long)offsetSamples * channels % _data.Length);
            for (int i = 0; i < data.Length; i++) data[i] = _data[(start + i) % _data.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (channels <= 0 || _data.Length == 0) return false;
            if (offsetSamples < 0 || offsetSamples >= samples) throw new ArgumentException("AudioClip.SetData failed; invalid offsetSamples");
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) _data[(start + i) % _data.Length] = data[i];
            return true;
        }
    }
}
