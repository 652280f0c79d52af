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
        public static bool touchSupported { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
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

        private static void Set(KeyState s, bool down)
        {
            if (s.Held == down) return;
            s.Held = down;
            if (down) s.DownFrame = Time.frameCount + 1;
            else s.UpFrame = Time.frameCount + 1;
        }

        // Held, or pressed and released between the same two frames.
        private static bool Held(KeyState s) { return s.Held || s.UpFrame == Time.frameCount; }

        public static bool GetKey(KeyCode key) { return Held(State(Keys, key)); }
        public static bool GetKeyDown(KeyCode key) { return State(Keys, key).DownFrame == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { return State(Keys, key).UpFrame == Time.frameCount; }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool GetButton(string name) { return Held(State(Buttons, name)); }
        public static bool GetButtonDown(string name) { return State(Buttons, name).DownFrame == Time.frameCount; }
        public static bool GetButtonUp(string name) { return State(Buttons, name).UpFrame == Time.frameCount; }

        public static float GetAxis(string axisName)
        {
            lock (Axes) return Axes.TryGetValue(axisName, out var v) ? v : 0f;
        }

        public static float GetAxisRaw(string axisName)
        {
            float v = GetAxis(axisName);
            return v > 0f ? 1f : v < 0f ? -1f : 0f;
        }

        private static KeyCode KeyFromName(string name)
        {
            switch (name)
            {
                case "space": return KeyCode.Space;
                case "return": case "enter": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
            }
            return Enum.TryParse(name, true, out KeyCode k) ? k : throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        // The stand-in's own setters, for a host or test.
        public static void SimulateKey(KeyCode key, bool down) { Set(State(Keys, key), down); }
        public static void SimulateMouseButton(int button, bool down) { SimulateKey(KeyCode.Mouse0 + button, down); }
        public static void SimulateButton(string name, bool down) { Set(State(Buttons, name), down); }
        public static void SimulateAxis(string axisName, float value) { lock (Axes) Axes[axisName] = value; }
        public static void SimulateTouches(params Touch[] value) { _touches = value ?? new Touch[0]; }
    }
}
