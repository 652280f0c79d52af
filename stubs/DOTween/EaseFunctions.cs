// Stands in for DOTween's ease curves: a plain stand-in written from this program's callers.
using System;

namespace DG.Tweening
{
    internal static class EaseFunctions
    {
        public static float Evaluate(Ease ease, float t)
        {
            // Only the linear, sine, quad, cubic and quart eases exist here. Unset and OutQuad
            // both fall to the default branch. DOTween's Expo, Circ, Back, Elastic and Bounce
            // eases and its custom curves are missing.
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (float)Math.Pow(1f - t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1f - (float)Math.Pow(1f - t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                default: return 1f - (1f - t) * (1f - t); // OutQuad, the default ease
            }
        }

        private static float InOut(float t, int power)
        {
            return t < 0.5f
                ? 0.5f * (float)Math.Pow(2 * t, power)
                : 1f - 0.5f * (float)Math.Pow(2 - 2 * t, power);
        }
    }
}
