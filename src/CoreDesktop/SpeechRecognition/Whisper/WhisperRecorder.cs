using System;
using System.Collections.Generic;
using System.Linq;
using Core.Microphone;
using Core.SpeechRecognition;
using JetBrains.Annotations;

namespace CoreDesktop.SpeechRecognition.Whisper
{
    [UsedImplicitly]
    public class WhisperRecorder : BaseRecorder
    {
        // Event that fires once we have an array with the correct sample rate ready to run
        public event Action<float[], int> OnAudioRecorded;

        readonly List<float> _recordedData = new();

        /// <summary>
        /// 16000 Hz is the rate the spectrogram model takes, and the 30-second buffer below is
        /// sized from it.
        /// </summary>
        public WhisperRecorder(IMicrophoneService mic) : base(mic, 16000)
        {
            OnFrameCaptured += AccumulatePcmSamples;
        }

        void AccumulatePcmSamples(float[] data)
        {
            _recordedData.AddRange(data);
        }

        /// <summary>
        /// Always emits exactly 480000 samples. Shorter takes are zero-padded, anything past 30
        /// seconds is dropped, and the buffer is cleared for the next take.
        /// </summary>
        public override void PostProcessAudio()
        {
            // 30 Seconds of audio
            var tmpArray = new float[16000 * 30];

            // The inference engine wants exactly 30 sec of audio,
            // so we copy at most the first 30 seconds into a fixed-length array
            var copyableData = _recordedData.ToArray();
            Array.Copy(copyableData, tmpArray, Math.Min(copyableData.Length, tmpArray.Length));

            // We call the event handler to kick off the inference engine
            OnAudioRecorded?.Invoke(tmpArray, tmpArray.Length);
            _recordedData.Clear();
        }
    }
}
