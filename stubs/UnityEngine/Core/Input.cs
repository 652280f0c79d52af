// Stand-in for UnityEngine.Input: a plain stand-in written from this program's callers.
// No device exists: a host or test is the keyboard and mouse, through Press (a key or mouse button held
// for a number of frames), HoldAxis (an axis such as "Mouse X" or "Mouse ScrollWheel" held at a value
// for a number of frames), Type (characters typed in the next frame) and mousePosition. What is pressed
// between frames takes effect in the next frame: "Down" in its first frame, "Up" in the frame after its
// last. The default Input Manager's virtual axes and buttons read the keys: Horizontal (A/D, arrows),
// Vertical (W/S, arrows), Submit (Return, keypad Enter), Cancel (Escape).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private sealed class Held
        {
            public int From = -1;
            public int To = -1;
            public float Value;
        }

        private static readonly Dictionary<KeyCode, Held> Keys = new Dictionary<KeyCode, Held>();
        private static readonly Dictionary<string, Held> Axes = new Dictionary<string, Held>();
        private static Touch[] _touches = new Touch[0];
        private static string _typed = "";
        private static int _typedFrame = -1;

        public static Vector3 mousePosition { get; set; }
        // Notches of the wheel; the Input Manager's "Mouse ScrollWheel" axis gives a tenth of a notch.
        public static Vector2 mouseScrollDelta { get { return new Vector2(0f, GetAxis("Mouse ScrollWheel") * 10f); } }
        public static bool mousePresent { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static string inputString { get { return _typedFrame == Time.frameCount ? _typed : ""; } }
        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
        public static int touchCount { get { return _touches.Length; } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= _touches.Length) throw new ArgumentException("Index out of bounds.");
            return _touches[index];
        }

        private static Held State<T>(Dictionary<T, Held> map, T key)
        {
            lock (map)
            {
                if (!map.TryGetValue(key, out var s)) map[key] = s = new Held();
                return s;
            }
        }

        // The stand-in's keyboard and mouse: a key (or KeyCode.Mouse0 + button) held down for the next frames.
        public static void Press(KeyCode key, int frames = 1)
        {
            var s = State(Keys, key);
            int next = Time.frameCount + 1;
            if (s.To < next) s.From = next;
            s.To = Math.Max(s.To, next + Math.Max(frames, 1));
        }

        // An axis (a mouse movement, a stick) held at a value for the next frames.
        public static void HoldAxis(string axisName, float value, int frames = 1)
        {
            var s = State(Axes, axisName);
            s.Value = value;
            s.From = Time.frameCount + 1;
            s.To = s.From + Math.Max(frames, 1);
        }

        // Characters typed in the next frame ('\b' a backspace, '\n' Return).
        public static void Type(string text)
        {
            _typed = text ?? "";
            _typedFrame = Time.frameCount + 1;
        }

        private static bool IsHeld(Held s) { return s.From <= Time.frameCount && Time.frameCount < s.To; }

        public static bool GetKey(KeyCode key) { return IsHeld(State(Keys, key)); }
        public static bool GetKeyDown(KeyCode key) { return State(Keys, key).From == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { return State(Keys, key).To == Time.frameCount; }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static bool GetButtonDown(string name)
        {
            switch (name)
            {
                case "Submit": return GetKeyDown(KeyCode.Return) || GetKeyDown(KeyCode.KeypadEnter);
                case "Cancel": return GetKeyDown(KeyCode.Escape);
            }
            return false;
        }

        public static float GetAxis(string axisName)
        {
            var s = State(Axes, axisName);
            float v = IsHeld(s) ? s.Value : 0f;
            switch (axisName)
            {
                case "Horizontal": v += Keyed(KeyCode.D, KeyCode.RightArrow) - Keyed(KeyCode.A, KeyCode.LeftArrow); break;
                case "Vertical": v += Keyed(KeyCode.W, KeyCode.UpArrow) - Keyed(KeyCode.S, KeyCode.DownArrow); break;
                default: return v;
            }
            return Mathf.Clamp(v, -1f, 1f);
        }

        private static float Keyed(KeyCode key, KeyCode alt) { return GetKey(key) || GetKey(alt) ? 1f : 0f; }

        public static float GetAxisRaw(string axisName)
        {
            float v = GetAxis(axisName);
            return v > 0f ? 1f : v < 0f ? -1f : 0f;
        }
    }
}
