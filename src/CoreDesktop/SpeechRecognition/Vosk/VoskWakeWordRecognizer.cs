/*
 * Listens for a configured start word in English speech and raises OnStartWordRecognized when a
 * final transcription contains it. Initialize creates a VoskRecorder and an English Processor at
 * the recorder's device frequency, subscribes to transcription results, and stores the start word
 * lower-cased and trimmed. Recording is started and stopped through the recorder, and
 * CheckAndDownloadLanguagePackage loads the English model package. Dispose unsubscribes, then
 * releases the processor and recorder.
 */
using System;
using System.Linq;
using System.Threading;
using Core.Common;
using Core.Loading;
using Core.Microphone;
using Core.SpeechRecognition;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace CoreDesktop.SpeechRecognition.Vosk
{
    [UsedImplicitly]
    public sealed class VoskWakeWordRecognizer : IWakeWordRecognizer
    {
        public bool Initialized { get; private set; }
        public event Action OnStartWordRecognized;
        public const string LanguageCode = "en";
        
        private VoskRecorder _voskRecorder;
        private Processor _processor;
        private string _startWord;
        private readonly IMicrophoneService _microphoneService;
        
        public VoskWakeWordRecognizer(IMicrophoneService microphoneService)
        {
            _microphoneService = microphoneService;
        }
        /// <summary>
        /// Returns Ok without work if already initialized or a processor exists. Recorder
        /// construction failures and processor errors are returned as the result.
        /// </summary>
        public Res Initialize(string startWord)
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
            
            if (Processor.Initialize(_voskRecorder, LanguageCode, _voskRecorder.CurrentDeviceFrequency)
                .IsErr(out var err, out _processor))
            {
                return err;
            }
            _processor.OnTranscriptionResult += OnTranscriptionResult;
            _startWord = startWord.ToLower().Trim();
            Initialized = true;
            return Res.Ok();
        }
        private void OnTranscriptionResult(string result)
        {
            var res = new RecognitionResult(result);
            if (res.Partial)
            {
                return;
            }
            // Partial results and empty texts are skipped, and only the highest-confidence phrase
            // is checked.
            var phrase = res.Phrases.OrderByDescending(p => p.Confidence).FirstOrDefault();
            if (phrase == null || string.IsNullOrEmpty(phrase.Text))
            {
                return;
            }
            Debug.Log("VoskWakeWordRecognizer::: " + phrase.Text);
            // Matching is a lower-cased substring test. With start word "hey robot", the phrase
            // "Hey Robot please" matches, and the event fires at most once per result.
            if (phrase.Text.ToLower().Trim().Contains(_startWord))
            {
                OnStartWordRecognized?.Invoke();
                return;
            }
        }
        public void StartRecording()
        {
            _voskRecorder?.StartRecording();
        }
        public void StopRecording()
        {
            _voskRecorder?.StopRecording();
        }
        public UniTask<Res> CheckAndDownloadLanguagePackage(ILoading loading, Opt<ApiAccess> accessOpt, CancellationToken cancellationToken)
        {
            // The package name is built from the language code, giving "vosk-en".
            return ZipLoader.Load("vosk-" + LanguageCode, loading, accessOpt, cancellationToken);
        }
        public void Dispose()
        {
            if (_processor != null)
            {
                _processor.OnTranscriptionResult -= OnTranscriptionResult;
                _processor.Dispose();
                _processor = null;
            }
            if (_voskRecorder != null)
            {
                _voskRecorder.Dispose();
                _voskRecorder = null;
            }
        }
    }
}
