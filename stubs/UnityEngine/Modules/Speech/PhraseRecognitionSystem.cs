// Stand-in for UnityEngine.Windows.Speech.PhraseRecognitionSystem: a plain stand-in written from this
// program's callers. No speech system exists on this machine: it is unsupported and fails when restarted.
using System;

namespace UnityEngine.Windows.Speech
{
    public static class PhraseRecognitionSystem
    {
        public delegate void ErrorDelegate(SpeechError errorCode);
        public delegate void StatusDelegate(SpeechSystemStatus status);

        public static event ErrorDelegate OnError;
        public static event StatusDelegate OnStatusChanged;
        public static SpeechSystemStatus Status { get; private set; } = SpeechSystemStatus.Stopped;

        internal static void ReportFailure()
        {
            Status = SpeechSystemStatus.Failed;
            OnStatusChanged?.Invoke(Status);
            OnError?.Invoke(SpeechError.UnknownError);
        }
    }
}
