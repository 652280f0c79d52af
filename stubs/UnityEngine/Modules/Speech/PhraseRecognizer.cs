// Stand-in for UnityEngine.Windows.Speech.PhraseRecognizer and PhraseRecognizedEventArgs: plain stand-ins
// written from this program's callers. Starting one fails, as no speech system exists here.
using System;

namespace UnityEngine.Windows.Speech
{
    public abstract class PhraseRecognizer : IDisposable
    {
        public delegate void PhraseRecognizedDelegate(PhraseRecognizedEventArgs args);

        public event PhraseRecognizedDelegate OnPhraseRecognized;

        public bool IsRunning { get; private set; }

        public void Start()
        {
            IsRunning = false;
            PhraseRecognitionSystem.ReportFailure();
        }

        public void Dispose()
        {
            IsRunning = false;
            OnPhraseRecognized = null;
        }
    }

    public struct PhraseRecognizedEventArgs
    {
    }
}
