// Stand-in for UnityEngine.Random: a plain stand-in written from this program's callers.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _rng = new System.Random();
        private static readonly object Gate = new object();

        public static void InitState(int seed) { lock (Gate) _rng = new System.Random(seed); }

        private static double Next() { lock (Gate) return _rng.NextDouble(); }

        public static float value { get { return (float)Next(); } }

        // Float range includes both ends; int range excludes max (and gives min when max <= min).
        public static float Range(float min, float max) { return min + (float)Next() * (max - min); }

        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            lock (Gate) return _rng.Next(min, max);
        }
    }
}
