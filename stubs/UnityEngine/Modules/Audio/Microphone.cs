// Stand-in for UnityEngine.Microphone: a plain stand-in written from this program's callers. No recording
// device exists here: the device list is empty and Start gives no clip, as Unity does without a device.
namespace UnityEngine
{
    public sealed class Microphone
    {
        public static string[] devices { get { return new string[0]; } }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            Debug.LogWarning("Microphone.Start: no microphone device is available (" + (deviceName ?? "default") + ")");
            return null;
        }

        public static void End(string deviceName) { }
        public static bool IsRecording(string deviceName) { return false; }
        public static int GetPosition(string deviceName) { return 0; }

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }
    }
}
