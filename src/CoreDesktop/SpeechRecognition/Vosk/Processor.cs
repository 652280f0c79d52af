/*
 * Streams microphone audio into an offline Vosk recognizer and reports each finished utterance as
 * a JSON string. Initialize loads the model from a per-language folder under the persistent data
 * path, hooks the recorder's frame event and starts a polling loop. Each captured frame is
 * converted to 16-bit PCM and queued, and the loop drains the queue every 100 ms. It feeds the
 * recognizer and raises OnTranscriptionResult when Vosk reports the end of an utterance. Dispose
 * cancels the loop and releases the native model and recognizer.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using Unity.Profiling;
using UnityEngine;
using Vosk;
using RuntimePlatform = UnityEngine.RuntimePlatform;

namespace CoreDesktop.SpeechRecognition.Vosk
{
    public class Processor : IDisposable
    {
        /// <summary>
        /// Passed to SetMaxAlternatives, so each Result() JSON lists up to this many candidate
        /// texts with confidences instead of a single text.
        /// </summary>
        public const int MaxAlternatives = 3;

        // Refs
        string _decompressedModelPath;
        bool _isDecompressing; // Flag to check whether we are currently decompressing the model

        // Vosk
        private readonly ConcurrentQueue<short[]> _threadedBufferQueue = new();
        private static readonly ProfilerMarker VoskRecognizerCreateMarker = new("VoskRecognizer.Create");
        private static readonly ProfilerMarker VoskRecognizerReadMarker = new("VoskRecognizer.AcceptWaveform");

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetShortPathNameW(string longPath, StringBuilder shortPath, uint bufferLength);


        Model _model;
        CancellationTokenSource _cts;
        VoskRecognizer _recognizer;

        public Action<string> OnTranscriptionResult;

        private Processor()
        {
        }

        /// <summary>
        /// Returns an error message rather than throwing when the folder is missing or the native
        /// model handle is null, and any exception is returned as the error.
        /// </summary>
        public static Res<Processor> Initialize(VoskRecorder voskRecorder, string languageCode, int frequency)
        {
            try
            {
                var path = $"{Application.persistentDataPath}/Resources/SpeechRecognition/vosk-{languageCode}";
                if (!Directory.Exists(path))
                {
                    return $"[Processor] Model file not found at {path}";
                }

                var processor = new Processor();
                var nativePath = ToNativePath(path);
                processor._model = new Model(nativePath);
                if (Model.getCPtr(processor._model).Handle == IntPtr.Zero)
                {
                    return $"[Processor] Vosk failed to load model at {nativePath}";
                }

                voskRecorder.OnFrameCaptured += processor.VoiceProcessorOnOnFrameCaptured;

                processor._cts = new CancellationTokenSource();
                processor.ThreadedWork(frequency).Forget();

                return processor;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        static string ToNativePath(string path)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    // Convert Unity path to Windows-compatible short path
                    var shortPath = new StringBuilder(1024);
                    // GetShortPathNameW returns the length written, 0 on failure, or the needed
                    // size when 1024 characters is too small; both failure cases fall back to the
                    // original path.
                    var result = GetShortPathNameW(path.Replace('/', '\\'), shortPath, (uint)shortPath.Capacity);

                    return result > 0 && result < shortPath.Capacity ? shortPath.ToString() : path;
                default:
                    return path;
            }
        }

        private void VoiceProcessorOnOnFrameCaptured(float[] data)
        {
            // convert the floats to 16 bit PCM

            var curatedFrame = new short[data.Length];

            for (var i = 0; i < data.Length; i++)
            {
                var clampedValue = Mathf.Clamp(data[i], -1.0f, 1.0f);
                // Example: 0.5 maps to floor(16383.5) = 16383, and 1.2 is clamped first, giving
                // 32767.
                curatedFrame[i] = (short)Math.Floor(clampedValue * 32767);
            }

            _threadedBufferQueue.Enqueue(curatedFrame);
        }

        private async UniTask ThreadedWork(int frequency)
        {
            if (_recognizer == null)
            {
                _recognizer = new VoskRecognizer(_model, frequency);
                _recognizer.SetMaxAlternatives(MaxAlternatives);
            }

            while (true)
            {
                while (_threadedBufferQueue.TryDequeue(out var threadData))
                {
                    // AcceptWaveform returns true only at the end of an utterance; until then,
                    // audio just accumulates inside the recognizer.
                    if (!_recognizer.AcceptWaveform(threadData, threadData.Length)) continue;

                    string result = _recognizer.Result();

                    OnTranscriptionResult?.Invoke(result);
                }

                // Resumes on the Update player loop, and cancelling _cts makes the delay throw,
                // which ends the otherwise endless loop.
                await UniTask.Delay(
                    TimeSpan.FromMilliseconds(100),
                    false,
                    PlayerLoopTiming.Update,
                    _cts.Token,
                    false);
            }
        }


        public void Dispose()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _model?.Dispose();
            _recognizer?.Dispose();
        }
    }
}
