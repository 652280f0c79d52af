// Stand-in for UnityEngine.Gradient and its keys: plain stand-ins written from this program's callers.
// Evaluate blends linearly between the colour keys and between the alpha keys.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1 }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get { return (GradientColorKey[])_colorKeys.Clone(); } set { _colorKeys = value.OrderBy(k => k.time).ToArray(); } }
        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])_alphaKeys.Clone(); } set { _alphaKeys = value.OrderBy(k => k.time).ToArray(); } }
        public GradientMode mode { get; set; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            var c = Blend(_colorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
            var a = Blend(_alphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0f, 0f, 0f))).ToArray(), time);
            return new Color(c.x, c.y, c.z, a.x);
        }

        private Vector4 Blend((float time, Vector4 value)[] keys, float t)
        {
            if (keys.Length == 0) return Vector4.one;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (t > keys[i].time) continue;
                if (mode == GradientMode.Fixed) return keys[i].value;
                float span = keys[i].time - keys[i - 1].time;
                return span <= 0f ? keys[i].value : Vector4.Lerp(keys[i - 1].value, keys[i].value, (t - keys[i - 1].time) / span);
            }
            return keys[keys.Length - 1].value;
        }
    }
}
