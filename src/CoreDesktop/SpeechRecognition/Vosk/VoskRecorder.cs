using Core.Common;
using Core.Microphone;
using Core.SpeechRecognition;
using UnityEngine;

namespace CoreDesktop.SpeechRecognition.Vosk
{
    public class VoskRecorder : BaseRecorder
    {
        /// <summary>
        /// No fixed rate is requested, so the device's own rate applies.
        /// </summary>
        public VoskRecorder(IMicrophoneService mic) : base(mic, Opt<int>.None())
        {
        }

        public override void PostProcessAudio()
        {
            // Push silent buffers at the end of the recording to flush out any remaining words in the pipeline.
            PushSilentBuffers(2f);
        }

        private void PushSilentBuffers(float seconds)
        {
            // Uses 512-sample frames. At 48000 Hz, 2 s gives ceil(48000 / 512 * 2) = ceil(187.5) =
            // 188 frames.
            var bufferCount = Mathf.CeilToInt(CurrentDeviceFrequency / 512f * seconds);
            var array = new float[512];
            for (var i = 0; i < bufferCount; i++)
            {
                InvokeFrameCapture(array);
            }
        }
    }
}
