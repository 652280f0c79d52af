// Stand-in for Unity.Profiling.ProfilerMarker: a plain stand-in written from this program's callers. No
// profiler is attached; a marker counts its samples and their time.
using System;
using System.Diagnostics;

namespace Unity.Profiling
{
    public struct ProfilerMarker
    {
        private readonly Stats _stats;

        public ProfilerMarker(string name)
        {
            _stats = new Stats { Name = name };
        }
        public void End() { _stats?.Watch.Stop(); }

        public struct AutoScope : IDisposable
        {
            private readonly ProfilerMarker _marker;

            internal AutoScope(ProfilerMarker marker)
            {
                _marker = marker;
            }

            public void Dispose() { _marker.End(); }
        }

        private sealed class Stats
        {
            public string Name;
            public readonly Stopwatch Watch = new Stopwatch();
        }
    }
}
