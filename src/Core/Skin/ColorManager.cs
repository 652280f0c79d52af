using UnityEngine;

namespace Core.Skin
{
    /// <summary>
    /// Swaps the brand colour for the active skin's colour. Colours of the brand's hue (purple) take
    /// the skin's hue, keeping their own saturation, brightness and alpha; every other colour, and
    /// every colour while no skin is active, passes through unchanged.
    /// </summary>
    public static class ColorManager
    {
        private const float HueTolerance = 0.06f;
        private const float MinSaturation = 0.15f;

        /// <summary>The brand purple (#A200D2) that the UI and the templates are drawn in.</summary>
        public static readonly Color BrandColor = new Color(0.635f, 0f, 0.824f, 1f);

        public static bool HasSkin { get; private set; }
        public static Color SkinColor { get; private set; } = BrandColor;

        public static void SetSkin(Color skinColor)
        {
            SkinColor = skinColor;
            HasSkin = true;
        }

        public static void ResetSkin()
        {
            SkinColor = BrandColor;
            HasSkin = false;
        }

        public static Color GetNewColor(Color color)
        {
            if (!HasSkin) return color;

            ToHsv(color, out var h, out var s, out var v);
            ToHsv(BrandColor, out var brandHue, out _, out _);
            if (s < MinSaturation || HueDistance(h, brandHue) > HueTolerance) return color;

            ToHsv(SkinColor, out var skinHue, out var skinSat, out _);
            // A grey skin makes the brand colours grey too.
            var newColor = FromHsv(skinHue, skinSat < MinSaturation ? skinSat : s, v);
            newColor.a = color.a;
            return newColor;
        }

        /// <summary>"#9D00F8" in, the skin's matching "#RRGGBB" out; an unreadable code is returned as is.</summary>
        public static string TranslateColorCodeOnly(string htmlColorCode)
        {
            if (!HasSkin || !ColorUtility.TryParseHtmlString(htmlColorCode, out var color)) return htmlColorCode;
            return "#" + ColorUtility.ToHtmlStringRGB(GetNewColor(color));
        }

        private static float HueDistance(float a, float b)
        {
            var d = Mathf.Abs(a - b);
            return Mathf.Min(d, 1f - d);
        }

        private static void ToHsv(Color c, out float h, out float s, out float v)
        {
            var max = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
            var min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
            var delta = max - min;
            v = max;
            s = max <= 0f ? 0f : delta / max;
            if (delta <= 0f)
            {
                h = 0f;
                return;
            }

            if (max == c.r) h = (c.g - c.b) / delta;
            else if (max == c.g) h = 2f + (c.b - c.r) / delta;
            else h = 4f + (c.r - c.g) / delta;
            h /= 6f;
            if (h < 0f) h += 1f;
        }

        private static Color FromHsv(float h, float s, float v)
        {
            var sector = h * 6f;
            var i = Mathf.FloorToInt(sector) % 6;
            var f = sector - Mathf.Floor(sector);
            var p = v * (1f - s);
            var q = v * (1f - s * f);
            var t = v * (1f - s * (1f - f));
            switch (i)
            {
                case 0: return new Color(v, t, p, 1f);
                case 1: return new Color(q, v, p, 1f);
                case 2: return new Color(p, v, t, 1f);
                case 3: return new Color(p, q, v, 1f);
                case 4: return new Color(t, p, v, 1f);
                default: return new Color(v, p, q, 1f);
            }
        }
    }
}
