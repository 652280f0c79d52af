// Stand-in for UnityEngine.Random: a plain stand-in written from this program's callers.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _rng = new System.Random();
        private static readonly object Gate = new object();

        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            lock (Gate) return _rng.Next(min, max);
        }
    }
}
