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

        public string Name { get { return _stats?.Name; } }
        public long Count { get { return _stats?.Count ?? 0; } }
        public TimeSpan Elapsed { get { return _stats?.Watch.Elapsed ?? TimeSpan.Zero; } }

        public void Begin()
        {
            if (_stats == null) return;
            _stats.Count++;
            _stats.Watch.Start();
        }

        public void Begin(UnityEngine.Object contextUnityObject) { Begin(); }
        public void End() { _stats?.Watch.Stop(); }

        public AutoScope Auto()
        {
            Begin();
            return new AutoScope(this);
        }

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
            public long Count;
            public readonly Stopwatch Watch = new Stopwatch();
        }
    }
}
