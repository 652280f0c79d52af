/*
 * Collects microphone frames into a sample buffer between StartRecording and StopRecording,
 * reporting each frame's peak level as it arrives, then encodes the finished take as WAV and
 * awaits the transcription call. Initialize must run first: it subscribes OnData to the microphone
 * service, and StartRecording does nothing until then. Progress and failures reach listeners
 * through OnLoading, and a non-blank result through OnSpeechRecognized. Dispose stops the device,
 * unsubscribes and cancels any transcription still pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Core.Api.Transcribe;
using Core.Common;
using Core.Microphone;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.SpeechRecognition.OpenAi
{
    /// <summary>
    /// The online recognizer: records the microphone while recording is on, then sends the phrase
    /// as a WAV file to the backend's transcription function and raises the text it returns.
    /// </summary>
    public class OpenAiSpeechRecognizer : ISpeechRecognizer
    {
        private const int Frequency = 16000;
        private const int MaxSeconds = 60;

        private readonly IApiAccessProvider _apiAccessProvider;
        private readonly IMicrophoneService _microphoneService;
        private readonly List<float> _samples = new List<float>();
        /// <summary>
        /// Replaced after each cancel in Dispose, so takes started afterwards get a token that is
        /// not already cancelled.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private string _device;
        /// <summary>
        /// Rate written into the WAV header; 16000 until a device reports its own.
        /// </summary>
        private int _frequency = Frequency;

        public bool Initialized { get; private set; }
        public bool SendWhenReady { get; set; }
        public bool Recording { get; private set; }

        public event Action<string> OnSpeechRecognized;
        public event Action<string> OnSpeechPartialResult;
        public event Action<float> OnVolumeData;
        public event Action<Res<bool>> OnLoading;

        public OpenAiSpeechRecognizer(IApiAccessProvider apiAccessProvider, IMicrophoneService microphoneService)
        {
            _apiAccessProvider = apiAccessProvider;
            _microphoneService = microphoneService;
        }

        public Res Initialize(LanguageModel currentLanguage)
        {
            // Repeated calls return Ok without subscribing OnData a second time.
            if (Initialized) return Res.Ok();
            if (_microphoneService == null) return Res.Err("[OpenAiSpeechRecognizer] No microphone service");
            _microphoneService.OnDataEvent += OnData;
            Initialized = true;
            return Res.Ok();
        }

        public void StartRecording()
        {
            if (!Initialized || Recording) return;
            // The first listed device is taken; with no devices this is null.
            _device = _microphoneService.Devices?.FirstOrDefault();
            _samples.Clear();
            Recording = _microphoneService.StartRecording(_device, true, MaxSeconds, Frequency);
            if (!Recording)
            {
                // A microphone failure is reported through OnLoading, and Recording stays false.
                OnLoading?.Invoke(Res<bool>.Err("[OpenAiSpeechRecognizer] Microphone did not start"));
                return;
            }

            var frequency = _microphoneService.GetFrequency(_device);
            // The header must match the rate the device really delivers; a non-positive report
            // falls back to 16000.
            _frequency = frequency > 0 ? frequency : Frequency;
        }

        public void StopRecording()
        {
            if (!Recording) return;
            Recording = false;
            _microphoneService.EndRecording(_device);
            // The transcription gets its own copy, so a new take that clears _samples cannot
            // change it.
            var samples = _samples.ToArray();
            _samples.Clear();
            Transcribe(samples, _cts.Token).Forget();
        }

        private void OnData(float[] data)
        {
            // Frames that arrive while not recording are dropped.
            if (!Recording || data == null) return;
            _samples.AddRange(data);
            var peak = 0f;
            // Peak is the largest absolute sample: a frame [0.1, -0.6, 0.3] reports 0.6.
            foreach (var s in data) peak = Mathf.Max(peak, Mathf.Abs(s));
            OnVolumeData?.Invoke(peak);
        }

        private async UniTaskVoid Transcribe(float[] samples, CancellationToken token)
        {
            // An empty take raises no loading event and sends nothing.
            if (samples.Length == 0) return;
            OnLoading?.Invoke(Res<bool>.Ok(true));
            try
            {
                var res = await Transcriber.Process(_apiAccessProvider.GetApiAccess(), ToWav(samples, _frequency), token);
                if (res.IsErr(out Exception error, out var text))
                {
                    OnLoading?.Invoke(Res<bool>.Err(error));
                    return;
                }

                // Loading ends before the text is raised; whitespace-only text ends loading
                // without an OnSpeechRecognized call.
                OnLoading?.Invoke(Res<bool>.Ok(false));
                if (!string.IsNullOrWhiteSpace(text)) OnSpeechRecognized?.Invoke(text.Trim());
            }
            catch (OperationCanceledException)
            {
                // Cancelling through Dispose still ends the loading state instead of leaving it
                // on.
                OnLoading?.Invoke(Res<bool>.Ok(false));
            }
        }

        /// <summary>16-bit mono PCM WAV.</summary>
        private static byte[] ToWav(float[] samples, int frequency)
        {
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            // Two bytes per sample: one second at 16000 Hz gives 32000 data bytes and a RIFF size
            // of 32036.
            var dataSize = samples.Length * 2;
            writer.Write("RIFF"u8.ToArray());
            writer.Write(36 + dataSize);
            writer.Write("WAVE"u8.ToArray());
            writer.Write("fmt "u8.ToArray());
            writer.Write(16);
            // PCM format, then one channel.
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(frequency);
            // Byte rate and block align follow from mono 16-bit: two bytes per frame.
            writer.Write(frequency * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data"u8.ToArray());
            writer.Write(dataSize);
            foreach (var s in samples)
            {
                // Clamped to -1..1 and scaled by 32767; the cast truncates, so 0.5 becomes 16383.
                writer.Write((short)(Mathf.Clamp(s, -1f, 1f) * short.MaxValue));
            }

            writer.Flush();
            return stream.ToArray();
        }

        public void Dispose()
        {
            if (Recording)
            {
                Recording = false;
                _microphoneService.EndRecording(_device);
            }

            // Only unsubscribes when Initialize actually subscribed.
            if (Initialized) _microphoneService.OnDataEvent -= OnData;
            Initialized = false;
            _cts.Cancel();
            _cts = new CancellationTokenSource();
        }
    }
}
