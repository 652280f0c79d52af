// Stand-in for UnityEngine.ColorUtility: a plain stand-in written from this program's callers.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        private static readonly Dictionary<string, string> Named = new Dictionary<string, string>
        {
            { "red", "FF0000" }, { "cyan", "00FFFF" }, { "blue", "0000FF" }, { "darkblue", "0000A0" },
            { "lightblue", "ADD8E6" }, { "purple", "800080" }, { "yellow", "FFFF00" }, { "lime", "00FF00" },
            { "fuchsia", "FF00FF" }, { "white", "FFFFFF" }, { "silver", "C0C0C0" }, { "grey", "808080" },
            { "gray", "808080" }, { "black", "000000" }, { "orange", "FFA500" }, { "brown", "A52A2A" },
            { "maroon", "800000" }, { "green", "008000" }, { "olive", "808000" }, { "navy", "000080" },
            { "teal", "008080" }, { "aqua", "00FFFF" }, { "magenta", "FF00FF" },
        };

        private static string Hex(byte b) { return b.ToString("X2"); }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return Hex(c.r) + Hex(c.g) + Hex(c.b);
        }

        // Accepts #RGB, #RGBA, #RRGGBB, #RRGGBBAA and the usual colour names.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string s;
            if (htmlString[0] == '#') s = htmlString.Substring(1);
            else if (!Named.TryGetValue(htmlString.ToLowerInvariant(), out s)) return false;
            if (s.Length == 3 || s.Length == 4)
            {
                var sb = new System.Text.StringBuilder();
                foreach (var ch in s) sb.Append(ch).Append(ch);
                s = sb.ToString();
            }
            if (s.Length != 6 && s.Length != 8) return false;
            var bytes = new byte[4];
            bytes[3] = 255;
            for (int i = 0; i < s.Length / 2; i++)
            {
                if (!byte.TryParse(s.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i])) return false;
            }
            color = new Color32(bytes[0], bytes[1], bytes[2], bytes[3]);
            return true;
        }
    }
}
