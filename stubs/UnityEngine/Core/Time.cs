// Stand-in for UnityEngine.Time: a plain stand-in written from this program's callers.
// A simulated clock: every frame of PlayerLoopRunner advances it by FrameDuration.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch Real = Stopwatch.StartNew();
        private static double _time, _unscaled, _fixedTime;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float time { get { return (float)_time; } }
        public static double timeAsDouble { get { return _time; } }
        public static float unscaledTime { get { return (float)_unscaled; } }

        // Never behind the simulated clock, never behind the wall clock (so busy waits end).
        public static double realtimeSinceStartupAsDouble
        {
            get { return System.Math.Max(_unscaled, Real.Elapsed.TotalSeconds); }
        }

        public static float realtimeSinceStartup { get { return (float)realtimeSinceStartupAsDouble; } }

        internal static void Advance(float frame)
        {
            frameCount++;
            unscaledDeltaTime = frame;
            deltaTime = frame * timeScale;
            _unscaled += frame;
            _time += deltaTime;
            _fixedTime = _time;
        }
    }
}
