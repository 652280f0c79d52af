/*
 * Holds the UI's base color presets and two color helpers. Three presets pass through
 * ColorManager.GetNewColor on every access, while Disabled stays a fixed gray.
 */
using Core.Skin;
using UnityEngine;

namespace Core.UI
{
    public static class Colors {
        public static Color DefaultTransparent => ColorManager.GetNewColor(new Color(0.635f, 0, 0.824f, 0.67f));
        public static Color DefaultOpaque      => ColorManager.GetNewColor(new Color(0.635f, 0, 0.824f, 1));
        public static Color Disabled           => new Color(0.7333f, 0.7333f, 0.7333f, 1);
        public static Color Visited            => ColorManager.GetNewColor(new Color(0.8f, 0.5137f, 0.8862f, 1));

        public static Color FromHtmlColor(string htmlColor) {
            // An unparseable string returns cyan instead of throwing.
            return ColorUtility.TryParseHtmlString(htmlColor, out var color) ? color : Color.cyan;
        }

        /// <summary>
        /// Any channel left null keeps its value from c. For example, c.CopyWith(a: 0.5f) keeps r,
        /// g and b and sets alpha to 0.5.
        /// </summary>
        public static Color CopyWith(this Color c, float? r = null, float? g = null, float? b = null, float? a = null) {
            return new Color(r ?? c.r, g ?? c.g, b ?? c.b, a ?? c.a);
        }
    }
}
