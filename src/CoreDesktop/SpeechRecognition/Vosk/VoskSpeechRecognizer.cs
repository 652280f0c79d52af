/*
 * Turns microphone frames into final recognized text and a volume level for listeners. Initialize
 * builds a VoskRecorder on the microphone service and a Processor for the language code at the
 * recorder's device frequency, then subscribes to processor results and recorder frames. Each
 * captured frame raises OnVolumeData, and each final transcription raises OnSpeechRecognized with
 * its most confident phrase. Dispose clears listeners, unsubscribes and releases the processor and
 * recorder.
 */
using System;
using System.Linq;
using Core.Common;
using Core.Microphone;
using Core.SpeechRecognition;
using JetBrains.Annotations;
using UnityEngine;

namespace CoreDesktop.SpeechRecognition.Vosk
{
    public class VoskSpeechRecognizer : ISpeechRecognizer
    {
        public readonly IMicrophoneService _microphoneService;
        public event Action<string> OnSpeechRecognized;
        /// <summary>
        /// Handlers added here are dropped, so subscribers never receive partial results or loading
        /// updates from this class.
        /// </summary>
        public event Action<string> OnSpeechPartialResult
        {
            add { }
            remove { }
        }
        public event Action<float> OnVolumeData;
        public event Action<Res<bool>> OnLoading
        {
            add { }
            remove { }
        }

        private VoskRecorder _voskRecorder;
        private Processor _processor;

        public VoskSpeechRecognizer(IMicrophoneService microphoneService)
        {
            _microphoneService = microphoneService;
        }
        
        public bool Initialized { get; private set; }
        public bool SendWhenReady { get; set; }
        /// <summary>
        /// Returns Ok without work when already initialized or a processor exists. A recorder
        /// constructor exception or a processor error is returned as the failure, leaving
        /// Initialized false.
        /// </summary>
        public Res Initialize(LanguageModel currentLanguage)
        {
            if (Initialized)
            {
                return Res.Ok();
            }
            
            if (_processor != null)
            {
                return Res.Ok();
            }
            
            try
            {
                _voskRecorder = new VoskRecorder(_microphoneService); 
            }
            catch (Exception e)
            {
                return e;
            }
            if (Processor.Initialize(_voskRecorder, currentLanguage.LanguageCode, _voskRecorder.CurrentDeviceFrequency)
                .IsErr(out var err, out _processor))
            {
                return err;
            }
            _processor.OnTranscriptionResult += OnTranscriptionResult;
            _voskRecorder.OnFrameCaptured += OnFrameCaptured;
            Initialized = true;
            
            return Res.Ok();
        }
        private void OnFrameCaptured(float[] data)
        {
            // Converts floats to 16-bit values: 0.1 times 32767 gives 3276.7, floored to 3276.
            // InverseLerp(200, 10000, 3276) then gives about 0.31. Peaks at or below 200 give 0,
            // and peaks at or above 10000 give 1.
            var samples = new short[data.Length];
            for (var i = 0; i < data.Length; i++)
            {
                var value = Mathf.Clamp(data[i], -1f, 1f);
                samples[i] = (short)Math.Floor(value * short.MaxValue);
            }

            var amplitude = Mathf.InverseLerp(200f, 10000f, samples.Max());
            OnVolumeData?.Invoke(amplitude);
        }
        public void StartRecording()
        {
            _voskRecorder?.StartRecording();
        }
        public void StopRecording()
        {
            _voskRecorder?.StopRecording();
        }
        public bool Recording => _voskRecorder?.IsRecording ?? false;
        
        private void RemoveAllListeners()
        {
            OnVolumeData = null;
            OnSpeechRecognized = null;
        }
        
        private void OnTranscriptionResult(string result)
        {
            var res = new RecognitionResult(result);
            if (res.Partial)
            {
                return;
            }
            // Only final results pass, the highest-confidence phrase wins and empty text is
            // ignored. A leading space is prepended before listeners get the text.
            var phrase = res.Phrases.OrderByDescending(p => p.Confidence).FirstOrDefault();
            if (phrase == null || string.IsNullOrEmpty(phrase.Text))
            {
                return;
            }
            OnSpeechRecognized?.Invoke(" " + phrase.Text);
        }
        public void Dispose()
        {
            // Listeners are cleared first, so no further events reach them while the processor and
            // recorder are torn down.
            RemoveAllListeners();
            if (_processor != null)
            {
                _processor.OnTranscriptionResult -= OnTranscriptionResult;
                _processor.Dispose();
                _processor = null;
            }
            if (_voskRecorder != null)
            {
                _voskRecorder.OnFrameCaptured -= OnFrameCaptured;
                _voskRecorder.Dispose();
                _voskRecorder = null;
            }
        }
    }
}
