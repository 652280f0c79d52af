// Stand-ins for UnityEngine.Playables.PlayableDirector, PlayState and DirectorUpdateMode: plain stand-ins
// written from this program's callers. No timeline is evaluated here, and no director holds an asset, so
// none has an end: a playing director's time follows the simulated clock (unless its update mode is Manual).
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1, Delayed = 2 }

    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }

    public class PlayableDirector : Behaviour
    {
        private static readonly List<PlayableDirector> Playing = new List<PlayableDirector>();

        static PlayableDirector()
        {
            PlayerLoopRunner.Update += TickAll;
        }

        private PlayState _state = PlayState.Paused;

        public double time { get; set; }
        public bool playOnAwake { get; set; } = true;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public PlayState state { get { return _state; } }

        public void Play()
        {
            if (_state == PlayState.Playing) return;
            _state = PlayState.Playing;
            if (!Playing.Contains(this)) Playing.Add(this);
        }

        public void Pause()
        {
            _state = PlayState.Paused;
            Playing.Remove(this);
        }

        // Nothing to evaluate: no timeline exists here.
        public void Evaluate() { }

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
        }
    }
}
