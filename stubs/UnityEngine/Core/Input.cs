// Stand-in for UnityEngine.Input: a plain stand-in written from this program's callers.
// No device exists: the state is what a host or test sets through the Simulate* methods. A press or
// release set between frames is reported as "Down"/"Up" during the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private sealed class KeyState
        {
            public bool Held;
            public int DownFrame = -1;
            public int UpFrame = -1;
        }

        private static readonly Dictionary<KeyCode, KeyState> Keys = new Dictionary<KeyCode, KeyState>();
        private static readonly Dictionary<string, KeyState> Buttons = new Dictionary<string, KeyState>();
        private static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        private static Touch[] _touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool mousePresent { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static string inputString { get; set; } = "";
        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
        public static int touchCount { get { return _touches.Length; } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= _touches.Length) throw new ArgumentException("Index out of bounds.");
            return _touches[index];
        }

        private static KeyState State<T>(Dictionary<T, KeyState> map, T key)
        {
            lock (map)
            {
                if (!map.TryGetValue(key, out var s)) map[key] = s = new KeyState();
                return s;
            }
        }

        // Held, or pressed and released between the same two frames.
        private static bool Held(KeyState s) { return s.Held || s.UpFrame == Time.frameCount; }

        public static bool GetKey(KeyCode key) { return Held(State(Keys, key)); }
        public static bool GetKeyDown(KeyCode key) { return State(Keys, key).DownFrame == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { return State(Keys, key).UpFrame == Time.frameCount; }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool GetButtonDown(string name) { return State(Buttons, name).DownFrame == Time.frameCount; }

        public static float GetAxis(string axisName)
        {
            lock (Axes) return Axes.TryGetValue(axisName, out var v) ? v : 0f;
        }

        public static float GetAxisRaw(string axisName)
        {
            float v = GetAxis(axisName);
            return v > 0f ? 1f : v < 0f ? -1f : 0f;
        }
    }
}
