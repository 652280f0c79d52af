/*
 * Adapts the Whisper recorder and processor to the speech recognizer interface. Initialize builds
 * both, letting the processor subscribe to recorded audio, and then forwards each finished
 * transcription as OnSpeechRecognized. Every captured frame also yields a volume level and, when
 * SendWhenReady is set, feeds a silence check that stops recording after two quiet seconds.
 * Partial results and loading updates are never raised. Dispose detaches and releases the
 * processor before the recorder.
 */
using System;
using System.Linq;
using Core.Common;
using Core.Microphone;
using Core.SpeechRecognition;
using UnityEngine;

namespace CoreDesktop.SpeechRecognition.Whisper
{
    public class WhisperSpeechRecognizer : ISpeechRecognizer, IDisposable
    {
        public bool Initialized { get; private set; }
        public bool SendWhenReady { get; set; }

        public event Action<string> OnSpeechRecognized;
        /// <summary>
        /// Subscriptions are discarded, so handlers added here never run.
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

        public bool Recording => _whisperRecorder?.IsRecording ?? false;

        private WhisperRecorder _whisperRecorder;
        private Processor _processor;
        private DateTime _lastSpeechTime;

        readonly IMicrophoneService _microphoneService;

        public WhisperSpeechRecognizer(IMicrophoneService microphoneService)
        {
            _microphoneService = microphoneService;
        }

        /// <summary>
        /// Calling again after success does nothing; on failure both parts are disposed and nulled
        /// and Initialized stays false, so a later call can retry.
        /// </summary>
        public Res Initialize(LanguageModel currentLanguage)
        {
            if (Initialized)
                return Res.Ok();

            try
            {
                _whisperRecorder = new WhisperRecorder(_microphoneService);
            }
            catch (Exception e)
            {
                return e;
            }


            _processor = new Processor();
            if (_processor.Init(_whisperRecorder, currentLanguage).IsErr(out Exception err))
            {
                _whisperRecorder?.Dispose();
                _whisperRecorder = null;
                _processor?.Dispose();
                _processor = null;
                return err;
            }

            _whisperRecorder.OnFrameCaptured += OnFrameCaptured;
            _processor.OnTranscriptionResult += OnTranscriptionResult;
            Initialized = true;
            return Res.Ok();
        }

        void OnFrameCaptured(float[] data)
        {
            // Triggers once per frame

            // calculate volume based on frame avg
            var curatedFrame = new short[data.Length];

            for (var i = 0; i < data.Length; i++)
            {
                var clampedValue = Mathf.Clamp(data[i], -1.0f, 1.0f);
                curatedFrame[i] = (short)Math.Floor(clampedValue * 32767);
            }

            var maxAmplitude = curatedFrame.Max();
            // InverseLerp maps a peak of 200 or less to 0 and 10000 or more to 1, so a peak of
            // 5100 gives 0.5.
            var volume = Mathf.InverseLerp(200, 10000, maxAmplitude);
            OnVolumeData?.Invoke(volume);

            DetectSilence(curatedFrame);
        }

        void DetectSilence(short[] frame)
        {
            if (!SendWhenReady)
                return;

            if (!_whisperRecorder.IsRecording)
                return;

            float root = BaseRecorder.CalculateRms(frame);
            TimeSpan checkDelay = TimeSpan.FromSeconds(2);
            DateTime now = DateTime.Now;
            // A frame whose RMS is at or above 0.02 counts as speech and restarts the two-second
            // window; quiet frames stop recording only once that window has passed.
            if (root < 0.02f)
            {
                if (now - _lastSpeechTime >= checkDelay)
                {
                    // trigger speech recognition
                    StopRecording();
                }
            }
            else
            {
                _lastSpeechTime = now;
            }
        }


        void OnTranscriptionResult(string result)
        {
            OnSpeechRecognized?.Invoke(result);
        }

        public void StartRecording()
        {
            // Resets the silence window; otherwise a stale time from an earlier session could stop
            // the new recording on its first quiet frame.
            _lastSpeechTime = DateTime.Now;
            _whisperRecorder?.StartRecording();
        }

        public void StopRecording()
        {
            _whisperRecorder?.StopRecording();
        }

        void RemoveAllListeners()
        {
            OnSpeechRecognized = null;
            OnVolumeData = null;
        }

        public void Dispose()
        {
            RemoveAllListeners();
            // The handler is removed before disposal, so a late result from the processor no
            // longer reaches this object.
            if (_processor != null)
            {
                _processor.OnTranscriptionResult -= OnTranscriptionResult;
                _processor.Dispose();
                _processor = null;
            }

            if (_whisperRecorder == null) return;

            _whisperRecorder.OnFrameCaptured -= OnFrameCaptured;
            _whisperRecorder.Dispose();
            _whisperRecorder = null;
        }
    }
}
