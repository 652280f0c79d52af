// Stand-ins for UnityEngine.Playables.PlayableDirector, IPlayableAsset, PlayState, DirectorWrapMode
// and DirectorUpdateMode: plain stand-ins written from this program's callers. No timeline is evaluated here.
// A playing director's time follows the simulated clock (unless its update mode is Manual); at the end of
// its asset's duration it holds, loops or stops as its wrap mode says. A director with no asset (a
// placeholder) has no end.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1, Delayed = 2 }

    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }

    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }

    public interface IPlayableAsset
    {
    }

    public class PlayableDirector : Behaviour
    {
        private static readonly List<PlayableDirector> Playing = new List<PlayableDirector>();

        static PlayableDirector()
        {
            PlayerLoopRunner.Update += TickAll;
        }

        private PlayState _state = PlayState.Paused;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get; set; }
        public double time { get; set; }
        public double initialTime { get; set; }
        public bool playOnAwake { get; set; } = true;
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public PlayState state { get { return _state; } }
        public double duration { get { return playableAsset != null ? playableAsset.duration : 0; } }
        public int evaluationCount { get; private set; }

        public void Play()
        {
            if (_state == PlayState.Playing) return;
            _state = PlayState.Playing;
            if (!Playing.Contains(this)) Playing.Add(this);
            played?.Invoke(this);
        }

        public void Pause()
        {
            bool wasPlaying = _state == PlayState.Playing;
            _state = PlayState.Paused;
            Playing.Remove(this);
            if (wasPlaying) paused?.Invoke(this);
        }

        public void Stop()
        {
            _state = PlayState.Paused;
            Playing.Remove(this);
            time = initialTime;
            stopped?.Invoke(this);
        }

        public void Evaluate() { evaluationCount++; }

        private static void TickAll()
        {
            foreach (var director in Playing.ToArray())
            {
                if (director == null) Playing.Remove(director);
                else director.Tick();
            }
        }

        private void Tick()
        {
            if (timeUpdateMode == DirectorUpdateMode.Manual || !isActiveAndEnabled) return;
            time += timeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime;
            double end = duration;
            if (playableAsset == null || end <= 0 || time < end) return;
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop:
                    time %= end;
                    break;
                case DirectorWrapMode.Hold:
                    time = end;
                    break;
                default:
                    Stop();
                    break;
            }
        }
    }
}
