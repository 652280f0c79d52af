// Stands in for DOTween's shortcut tweens on Unity types: a plain stand-in written from this
// program's callers.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Color> DOColor(this Graphic target, Color endValue, float duration)
        {
            var tween = DOTween.To(() => target.color, c => target.color = c, endValue, duration);
            tween.target = target;
            return tween;
        }
    }
}
