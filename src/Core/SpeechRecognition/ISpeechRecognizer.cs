using System;
using Core.Common;

namespace Core.SpeechRecognition
{
    /// <summary>Turns the learner's speech into text: record, stop, then a recognized phrase arrives.</summary>
    public interface ISpeechRecognizer : IDisposable
    {
        bool Initialized { get; }
        /// <summary>When set, the phrase is handed on as soon as it is recognized.</summary>
        bool SendWhenReady { get; set; }
        bool Recording { get; }

        event Action<string> OnSpeechRecognized;
        event Action<string> OnSpeechPartialResult;
        event Action<float> OnVolumeData;
        /// <summary>Ok(true) while a phrase is being processed, Ok(false) when done, Err on failure.</summary>
        event Action<Res<bool>> OnLoading;

        Res Initialize(LanguageModel currentLanguage);
        void StartRecording();
        void StopRecording();
    }
}
