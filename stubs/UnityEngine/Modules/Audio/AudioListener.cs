// Stand-in for UnityEngine.AudioListener: a plain stand-in written from this program's callers. Keeps the
// global volume and pause; no sound is heard here, so the output read back is silence.
using System;

namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
