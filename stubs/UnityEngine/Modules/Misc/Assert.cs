// Stand-in for UnityEngine.Assertions.Assert and AssertionException: plain stand-ins written from this
// program's callers. A failed assertion throws, as in a development build with raiseExceptions set.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;

        private static void Fail(string message, string userMessage)
        {
            var e = new AssertionException(message, userMessage);
            if (raiseExceptions) throw e;
            Debug.LogException(e);
        }

        public static void IsTrue(bool condition) { IsTrue(condition, null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Assertion failure. Value was False\nExpected: True", message); }
        public static void IsFalse(bool condition) { IsFalse(condition, null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Assertion failure. Value was True\nExpected: False", message); }
        public static void IsNull<T>(T value) where T : class { IsNull(value, null); }
        public static void IsNull<T>(T value, string message) where T : class { if (!IsNullish(value)) Fail("Assertion failure. Value was not Null\nExpected: Value was Null", message); }
        public static void IsNotNull<T>(T value) where T : class { IsNotNull(value, null); }
        public static void IsNotNull<T>(T value, string message) where T : class { if (IsNullish(value)) Fail("Assertion failure. Value was Null\nExpected: Value was not Null", message); }
        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message) { if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Assertion failure. Values are not equal.\nExpected: " + expected + " == " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }
        public static void AreNotEqual<T>(T expected, T actual, string message) { if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Assertion failure. Values are equal.\nExpected: " + expected + " != " + actual, message); }

        public static void AreApproximatelyEqual(float expected, float actual, float tolerance = 1E-05f, string message = null)
        {
            if (Math.Abs(expected - actual) > tolerance) Fail("Assertion failure. Values are not close enough.\nExpected: " + expected + " == " + actual, message);
        }

        private static bool IsNullish(object value) { return value == null || (value is Object o && o == null); }
    }
}
