// Stands in for ModestTree.Assert (shipped with Zenject): a plain stand-in written from this program's
// callers. Each check throws a ZenjectException when it fails.
using Zenject;

namespace ModestTree
{
    public static class Assert
    {

        public static void That(bool condition, string message, params object[] args)
        {
            if (!condition) throw new ZenjectException("Assert hit! " + Format(message, args));
        }

        public static void IsNotNull(object value, string message = null, params object[] args)
        {
            if (IsNullOrDestroyed(value)) throw new ZenjectException("Assert hit! Unexpected null value. " + Format(message, args));
        }

        private static bool IsNullOrDestroyed(object value)
        {
            return value == null || value is UnityEngine.Object unityObject && unityObject == null;
        }

        private static string Format(string message, object[] args)
        {
            if (message == null) return "";
            return args == null || args.Length == 0 ? message : string.Format(message, args);
        }
    }
}
