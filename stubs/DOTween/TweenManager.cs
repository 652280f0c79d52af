// Stands in for DOTween's update loop: a plain stand-in written from this program's callers. Hooks
// the Unity stand-in's player loop once and moves every playing top-level tween each frame.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        private static readonly List<Tween> Tweens = new List<Tween>();
        private static bool _hooked;

        internal static void Add(Tween tween)
        {
            if (!_hooked)
            {
                _hooked = true;
                PlayerLoopRunner.Update += Update;
            }
            Tweens.Add(tween);
        }

        internal static List<Tween> ActiveTweens()
        {
            Tweens.RemoveAll(t => !t.active || t.sequenceParent != null);
            return new List<Tween>(Tweens);
        }

        private static void Update()
        {
            foreach (var tween in ActiveTweens())
            {
                if (tween.link is not null && !tween.link)
                {
                    // The linked object is gone: the tween dies with it.
                    tween.Kill();
                    continue;
                }
                tween.Step(tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }
    }
}
