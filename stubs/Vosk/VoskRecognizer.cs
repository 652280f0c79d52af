// Stands in for the Vosk recognizer: a plain stand-in written from this program's callers. Without
// an engine it recognises no words, but it takes the audio and finds utterance ends by energy: an
// utterance ends after 0.5 s of quiet that follows sound. Results are the JSON the callers parse,
// with empty text.
using System;

namespace Vosk
{
    public class VoskRecognizer : IDisposable
    {
        private const short QuietLevel = 500;
        private readonly float _sampleRate;
        private int _maxAlternatives;
        private bool _heardSound;
        private int _quietSamples;

        public VoskRecognizer(Model model, float sampleRate)
        {
            if (Model.getCPtr(model).Handle == IntPtr.Zero)
            {
                throw new ArgumentException("Vosk model is not loaded", nameof(model));
            }
            _sampleRate = sampleRate;
        }

        public void SetMaxAlternatives(int maxAlternatives)
        {
            _maxAlternatives = maxAlternatives;
        }

        /// <summary>Takes 16-bit samples; true when they end an utterance.</summary>
        public bool AcceptWaveform(short[] data, int len)
        {
            for (var i = 0; i < Math.Min(len, data.Length); i++)
            {
                if (Math.Abs((int)data[i]) > QuietLevel)
                {
                    _heardSound = true;
                    _quietSamples = 0;
                }
                else if (_heardSound)
                {
                    _quietSamples++;
                }
            }
            if (!_heardSound || _quietSamples < _sampleRate / 2)
            {
                return false;
            }
            _heardSound = false;
            _quietSamples = 0;
            return true;
        }

        public string Result()
        {
            return _maxAlternatives > 0
                ? "{\"alternatives\" : [ { \"confidence\" : 0.000000, \"text\" : \"\" } ] }"
                : "{\"text\" : \"\"}";
        }

        public void Dispose()
        {
        }
    }
}
