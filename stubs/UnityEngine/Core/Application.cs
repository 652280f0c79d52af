// Stand-in for UnityEngine.Application: a plain stand-in written from this program's callers.
// Data folders live under the directory named by UNITY_STANDIN_DATA (default <temp>/unity-standin);
// StreamingAssets there if it exists, else the build's StreamingAssets beside the program.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
        PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Lumin = 33, Stadia = 34, LinuxServer = 43, WindowsServer = 42, OSXServer = 44,
        PS5 = 44 + 1, VisionOS = 50
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        private static string Root
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "unity-standin");
                return dir;
            }
        }

        private static string Folder(string name)
        {
            var path = Path.Combine(Root, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string streamingAssetsPath
        {
            get
            {
                var path = Path.Combine(Root, "StreamingAssets");
                return Directory.Exists(path) ? path : Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            }
        }
        public static string dataPath { get { return Folder("data"); } }

        /// <summary>
        /// Unity's platform is read-only and names the platform actually running; here it is
        /// settable, starts as LinuxPlayer, and isMobilePlatform reads it.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Unity's version and absoluteURL are read-only; here both are settable, and unityVersion
        /// is a fixed value.
        /// </summary>
        public static string version { get; set; } = "1.0.0";
        public static string unityVersion { get { return "6000.0.58f2"; } }
        public static string absoluteURL { get; set; } = "";
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static string LastOpenedUrl { get; private set; }

        public static void Quit() { Quit(0); }

        public static void Quit(int exitCode)
        {
            quitting?.Invoke();
            PlayerLoopRunner.RequestQuit();
        }

        // Records the address; nothing is opened.
        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
            Debug.Log("Application.OpenURL: " + url);
        }

        internal static void RaiseLog(string message, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(message, stackTrace, type);
        }
    }
}
