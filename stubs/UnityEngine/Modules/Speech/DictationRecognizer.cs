// Stand-ins for UnityEngine.Windows.Speech.DictationRecognizer and the speech enums (ConfidenceLevel,
// SpeechSystemStatus, SpeechError, DictationCompletionCause, DictationTopicConstraint): plain stand-ins
// written from this program's callers. No speech recognizer exists on this machine: a recognizer never
// produces results; starting one fails, as without speech support, and reports it through status and events.
using System;

namespace UnityEngine.Windows.Speech
{
    public enum ConfidenceLevel { High = 0, Medium = 1, Low = 2, Rejected = 3 }

    public enum SpeechSystemStatus { Stopped = 0, Running = 1, Failed = 2 }

    public enum SpeechError { NoError = 0, TopicLanguageNotSupported = 1, GrammarLanguageMismatch = 2, GrammarCompilationFailure = 3, AudioQualityFailure = 4, PauseLimitExceeded = 5, TimeoutExceeded = 6, NetworkFailure = 7, MicrophoneUnavailable = 8, UnknownError = 9 }

    public enum DictationCompletionCause { Complete = 0, AudioQualityFailure = 1, Canceled = 2, TimeoutExceeded = 3, PauseLimitExceeded = 4, NetworkFailure = 5, MicrophoneUnavailable = 6, UnknownError = 7 }

    public enum DictationTopicConstraint { WebSearch = 0, Form = 1, Dictation = 2 }

    internal static class SpeechSupport
    {
        public const string Unsupported = "Speech recognition is not supported on this machine.";
    }

    public sealed class DictationRecognizer : IDisposable
    {
        public delegate void DictationHypothesisDelegate(string text);
        public delegate void DictationResultDelegate(string text, ConfidenceLevel confidence);
        public delegate void DictationCompletedDelegate(DictationCompletionCause cause);
        public delegate void DictationErrorHandler(string error, int hresult);

        public event DictationHypothesisDelegate DictationHypothesis;
        public event DictationResultDelegate DictationResult;
        public event DictationCompletedDelegate DictationComplete;
        public event DictationErrorHandler DictationError;

        public DictationRecognizer() : this(ConfidenceLevel.Medium, DictationTopicConstraint.Dictation) { }
        public DictationRecognizer(ConfidenceLevel minimumConfidence) : this(minimumConfidence, DictationTopicConstraint.Dictation) { }
        public DictationRecognizer(DictationTopicConstraint topic) : this(ConfidenceLevel.Medium, topic) { }

        public DictationRecognizer(ConfidenceLevel minimumConfidence, DictationTopicConstraint topic)
        {
            MinimumConfidence = minimumConfidence;
            Topic = topic;
        }

        public ConfidenceLevel MinimumConfidence { get; }
        public DictationTopicConstraint Topic { get; }
        public SpeechSystemStatus Status { get; private set; } = SpeechSystemStatus.Stopped;

        public void Start()
        {
            Status = SpeechSystemStatus.Failed;
            DictationError?.Invoke(SpeechSupport.Unsupported, unchecked((int)0x80004001));
            DictationComplete?.Invoke(DictationCompletionCause.UnknownError);
        }

        public void Stop()
        {
            if (Status != SpeechSystemStatus.Running) return;
            Status = SpeechSystemStatus.Stopped;
            DictationComplete?.Invoke(DictationCompletionCause.Complete);
        }

        public void Dispose()
        {
            Status = SpeechSystemStatus.Stopped;
            DictationHypothesis = null;
            DictationResult = null;
            DictationComplete = null;
            DictationError = null;
        }
    }
}
