// Stands in for the browser microphone component's device entry: a plain stand-in written from
// this program's callers.
using System;

namespace uMicrophoneWebGL
{
    [Serializable]
    public class Device
    {
        public string label;
        public int sampleRate;
    }
}
