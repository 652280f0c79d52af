/*
 * Adapts Unity's Windows DictationRecognizer to the ISpeechRecognizer interface and passes on only
 * final dictation results, through OnSpeechRecognized. The partial-result, volume and loading
 * events have empty accessors, so handlers added to them are never stored or called. Initialize
 * must run before StartRecording, StopRecording or Recording, because each of these reads the
 * recognizer that Initialize creates.
 */
using System;
using Core.Common;
using Core.Signals;
using Core.SpeechRecognition;
using Supyrb;
using UnityEngine.Windows.Speech;

namespace CoreDesktop.SpeechRecognition.Windows
{
    public class WindowsSpeechRecognizer: ISpeechRecognizer
    {
        public event Action<string> OnSpeechRecognized;
        public event Action<string> OnSpeechPartialResult
        {
            add{}
            remove{}
        }
        public event Action<float> OnVolumeData
        {
            add{}
            remove{}
        }
        public event Action<Res<bool>> OnLoading
        {
            add{}
            remove{}
        }
        public bool Initialized { get; private set; }
        public bool SendWhenReady { get; set; }
        public bool Recording => _dictationRecognizer.Status == SpeechSystemStatus.Running;
        
        private DictationRecognizer _dictationRecognizer;

        /// <summary>
        /// Runs once. Repeat calls return Ok without building a second recognizer, and the language
        /// model argument is ignored.
        /// </summary>
        public Res Initialize(LanguageModel _)
        {
            if(Initialized) return Res.Ok();
            _dictationRecognizer = new DictationRecognizer();
            _dictationRecognizer.DictationResult += DictationRecognizerOnDictationResult;
            Initialized = true;
            return Res.Ok();
        }

        /// <summary>
        /// Confidence is dropped, and every result text is passed on unchanged.
        /// </summary>
        private void DictationRecognizerOnDictationResult(string text, ConfidenceLevel confidence)
        {
            OnSpeechRecognized?.Invoke(text);
        }

        public void StartRecording()
        {
            _dictationRecognizer.Start();

        }

        public void StopRecording()
        {
            if(_dictationRecognizer.Status == SpeechSystemStatus.Running){
                _dictationRecognizer.Stop();
            }
            // A Failed status after the stop triggers recovery: a warning is shown, then the
            // recognizer is disposed and rebuilt. Dispose also clears OnSpeechRecognized, so
            // earlier subscribers get no results from the rebuilt recognizer.
            if(_dictationRecognizer.Status == SpeechSystemStatus.Failed){
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(Core.Books.TextData.Get(678)));
                this.Dispose();
                // Dispose leaves Initialized true, so it is cleared here. Otherwise Initialize
                // would return early and keep the disposed recognizer.
                Initialized = false;
                this.Initialize(null);
            }
        }

        private void RemoveAllListeners()
        {
            OnSpeechRecognized = null;
        }

        /// <summary>
        /// Clears subscribers before the null check, so it can be called before Initialize. The
        /// field still points at the disposed recognizer afterwards.
        /// </summary>
        public void Dispose()
        {
            RemoveAllListeners();
            if(_dictationRecognizer == null){
                return;
            }
            _dictationRecognizer.DictationResult -= DictationRecognizerOnDictationResult;
            _dictationRecognizer.Dispose();
        }
    }
}
