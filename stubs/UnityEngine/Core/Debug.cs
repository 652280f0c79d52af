// Stand-in for UnityEngine.Debug: a plain stand-in written from this program's callers.
// Messages go to the console (errors and exceptions to stderr) and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        private static readonly object Gate = new object();

        internal static void Write(LogType type, string message, string stackTrace)
        {
            lock (Gate)
            {
                var line = type == LogType.Log ? message : "[" + type + "] " + message;
                if (type == LogType.Log || type == LogType.Warning) Console.Out.WriteLine(line);
                else Console.Error.WriteLine(line);
            }
            Application.RaiseLog(message, stackTrace ?? "", type);
        }

        private static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Text(message), null); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), null); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), null); }

        public static void LogException(Exception exception)
        {
            if (exception == null) return;
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.ToString());
            if (exception.StackTrace != null) lock (Gate) Console.Error.WriteLine(exception.StackTrace);
        }

        /// <summary>
        /// Unity uses the context object to select it in the Editor's Console; this stub ignores it
        /// and logs the exception alone.
        /// </summary>
        public static void LogException(Exception exception, Object context) { LogException(exception); }
    }
}
