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

        public static bool isSupported { get { return false; } }
        public static SpeechSystemStatus Status { get; private set; } = SpeechSystemStatus.Stopped;

        public static void Restart() { ReportFailure(); }

        public static void Shutdown()
        {
            if (Status == SpeechSystemStatus.Stopped) return;
            Status = SpeechSystemStatus.Stopped;
            OnStatusChanged?.Invoke(Status);
        }

        internal static void ReportFailure()
        {
            Status = SpeechSystemStatus.Failed;
            OnStatusChanged?.Invoke(Status);
            OnError?.Invoke(SpeechError.UnknownError);
        }
    }
}
