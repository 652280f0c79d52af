// Stands in for DOTween's Sequence: a plain stand-in written from this program's callers. Tweens
// and callbacks are placed on a timeline; the sequence moves its tweens to their local time and
// calls each callback when its time is passed.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>
    /// Only Append, Insert, AppendCallback and InsertCallback exist here, unlike DOTween's
    /// Sequence, which also has Join, Prepend and the interval methods.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<(float start, Tween tween, TweenCallback callback)> _items =
            new List<(float, Tween, TweenCallback)>();
        private float _duration;
        private float _lastAppendStart;
        private float _lastLoopTime = -1f;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal override float LoopDuration => _duration;

        public Sequence Append(Tween tween)
        {
            _lastAppendStart = _duration;
            return Insert(_duration, tween);
        }

        public Sequence Insert(float atPosition, Tween tween)
        {
            if (tween == null || tween.sequenceParent != null || !tween.active)
            {
                return this;
            }
            tween.sequenceParent = this;
            var start = atPosition + tween.delay;
            _items.Add((start, tween, null));
            _duration = Math.Max(_duration, start + tween.Duration());
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return InsertCallback(_duration, callback);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            if (callback != null)
            {
                _items.Add((atPosition, null, callback));
                _duration = Math.Max(_duration, atPosition);
            }
            return this;
        }

        internal void KillNested()
        {
            foreach (var item in _items)
            {
                item.tween?.Kill();
            }
        }

        internal override void Startup()
        {
        }

        internal override void Apply(float loopFraction, float loopTime)
        {
            if (loopTime < _lastLoopTime)
            {
                // A new loop (or a restart): the callbacks may run again.
                _lastLoopTime = -1f;
            }
            foreach (var (start, tween, callback) in _items.ToArray())
            {
                if (tween != null)
                {
                    if (!tween.active || (loopTime < start && !tween.started))
                    {
                        continue;
                    }
                    var local = Math.Min(Math.Max(loopTime - start, 0f), tween.Duration());
                    if (!tween.started || local != tween.position)
                    {
                        tween.Goto(local);
                    }
                }
                else if (_lastLoopTime < start && loopTime >= start)
                {
                    callback();
                }
            }
            _lastLoopTime = loopTime;
        }
    }
}
