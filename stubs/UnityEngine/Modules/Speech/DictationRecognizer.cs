// Stand-ins for UnityEngine.Windows.Speech.DictationRecognizer and the speech enums (ConfidenceLevel,
// SpeechSystemStatus): plain stand-ins written from this program's callers. No speech recognizer exists
// on this machine: a recognizer never produces results; starting one fails, as without speech support,
// and reports it through its status.
using System;

namespace UnityEngine.Windows.Speech
{
    public enum ConfidenceLevel { High = 0, Medium = 1, Low = 2, Rejected = 3 }

    public enum SpeechSystemStatus { Stopped = 0, Running = 1, Failed = 2 }

    public sealed class DictationRecognizer : IDisposable
    {
        public delegate void DictationResultDelegate(string text, ConfidenceLevel confidence);

        public event DictationResultDelegate DictationResult;

        public SpeechSystemStatus Status { get; private set; } = SpeechSystemStatus.Stopped;

        public void Start()
        {
            Status = SpeechSystemStatus.Failed;
        }

        public void Stop()
        {
            if (Status != SpeechSystemStatus.Running) return;
            Status = SpeechSystemStatus.Stopped;
        }

        public void Dispose()
        {
            Status = SpeechSystemStatus.Stopped;
            DictationResult = null;
        }
    }
}
