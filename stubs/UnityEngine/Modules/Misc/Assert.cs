// Stand-in for UnityEngine.Assertions.Assert: a plain stand-in written from this program's callers. The
// program imports this namespace without calling into it yet; a failed assertion throws, as in a
// development build.
using System;

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) throw new Exception("Assertion failure. Value was False\nExpected: True" + (message == null ? "" : "\n" + message));
        }
    }
}
