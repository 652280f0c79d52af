// Stands in for DOTween's Tweener: a plain stand-in written from this program's callers. It moves
// one value from the getter's value at start-up to the end value through the setter.
using System;

namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        internal float duration;

        internal override float LoopDuration => duration;
    }

    public sealed class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private T _startValue;

        public T endValue;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            _getter = getter;
            _setter = setter;
            _lerp = lerp;
            this.endValue = endValue;
            this.duration = Math.Max(0f, duration);
        }

        internal override void Startup()
        {
            _startValue = _getter();
        }

        internal override void Apply(float loopFraction, float loopTime)
        {
            _setter(_lerp(_startValue, endValue, EaseFunctions.Evaluate(easeType, loopFraction)));
        }
    }
}
