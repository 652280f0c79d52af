// Stands in for DOTween's Tween: a plain stand-in written from this program's callers. A tween is
// moved along by TweenManager on every player-loop Update (scaled time, or unscaled time after
// SetUpdate(true)); a tween inside a Sequence is moved by the sequence instead.
using System;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public object target;
        public float timeScale = 1f;
        /// <summary>
        /// Only the complete, update and kill callbacks exist here. DOTween tweens also have
        /// OnStart, OnPlay, OnPause, OnRewind and OnStepComplete.
        /// </summary>
        public TweenCallback onComplete;
        public TweenCallback onUpdate;
        public TweenCallback onKill;

        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease easeType = Ease.OutQuad;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal UnityEngine.GameObject link;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool started;
        internal Sequence sequenceParent;
        internal float position;
        private float _elapsedDelay;

        /// <summary>Raised once when the tween completes or is killed (used by awaiters).</summary>
        internal event Action Ended;

        protected Tween()
        {
            TweenManager.Add(this);
        }

        internal abstract float LoopDuration { get; }

        /// <summary>Reads start values; called when the tween first moves.</summary>
        internal abstract void Startup();

        /// <summary>Applies the state at a fraction (0..1) of one loop.</summary>
        internal abstract void Apply(float loopFraction, float loopTime);

        public float Duration(bool includeLoops = true)
        {
            return includeLoops ? (loops < 0 ? float.PositiveInfinity : LoopDuration * loops) : LoopDuration;
        }

        public bool IsActive() => active;

        internal void Step(float deltaTime)
        {
            if (!active || !isPlaying || isComplete)
            {
                return;
            }
            // Only this tween's own timeScale scales time here, since this stub has no global
            // DOTween.timeScale to multiply in.
            deltaTime *= timeScale;
            if (_elapsedDelay < delay)
            {
                _elapsedDelay += deltaTime;
                if (_elapsedDelay < delay)
                {
                    return;
                }
                deltaTime = _elapsedDelay - delay;
                _elapsedDelay = delay;
            }
            Goto(position + deltaTime);
        }

        internal void Goto(float newPosition)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            var loopDuration = LoopDuration;
            var full = Duration();
            var reachedEnd = newPosition >= full;
            position = reachedEnd ? full : Math.Max(0f, newPosition);
            var loopIndex = 0;
            var loopTime = loopDuration;
            if (loopDuration > 0f && !reachedEnd)
            {
                loopIndex = (int)(position / loopDuration);
                loopTime = position - loopIndex * loopDuration;
            }
            else if (reachedEnd && loops > 1)
            {
                loopIndex = loops - 1;
            }
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1)
            {
                loopTime = loopDuration - loopTime;
            }
            Apply(loopDuration > 0f ? loopTime / loopDuration : 1f, loopTime);
            onUpdate?.Invoke();
            if (!reachedEnd)
            {
                isComplete = false;
                return;
            }
            if (isComplete)
            {
                return;
            }
            isComplete = true;
            onComplete?.Invoke();
            RaiseEnded();
            if (autoKill && sequenceParent == null)
            {
                Kill();
            }
        }

        /// <summary>
        /// Nothing is returned here, unlike DOTween's Play, which returns the tween so calls can be
        /// chained.
        /// </summary>
        public void Play()
        {
            if (active && !isComplete)
            {
                isPlaying = true;
            }
        }

        /// <summary>Sends the tween to its end values at once and calls OnComplete.</summary>
        public void Complete()
        {
            if (active && !isComplete && loops >= 0)
            {
                Goto(Duration());
            }
        }

        public void Kill(bool complete = false)
        {
            if (!active)
            {
                return;
            }
            if (complete)
            {
                Complete();
                if (!active)
                {
                    return;
                }
            }
            active = false;
            isPlaying = false;
            (this as Sequence)?.KillNested();
            onKill?.Invoke();
            RaiseEnded();
        }

        private void RaiseEnded()
        {
            var ended = Ended;
            Ended = null;
            ended?.Invoke();
        }
    }
}
