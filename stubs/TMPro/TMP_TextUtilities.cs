// Stand-in for TMPro.TMP_TextUtilities: a plain stand-in written from this program's callers.
// Hit tests use the character boxes of TMP_Text's simple layout, in the text's rect space.
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        // The hash TMP uses for link ids and tag names.
        public static int GetSimpleHashCode(string s)
        {
            int hashCode = 0;
            foreach (char c in s) hashCode = ((hashCode << 5) + hashCode) ^ c;
            return hashCode;
        }

        private static bool Local(TMP_Text text, Vector3 position, Camera camera, out Vector2 local)
        {
            local = Vector2.zero;
            return text != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(text.rectTransform, position, camera, out local);
        }

        private static bool Inside(TMP_CharacterInfo c, Vector2 p)
        {
            return p.x >= c.bottomLeft.x && p.x <= c.topRight.x && p.y >= c.bottomLeft.y && p.y <= c.topRight.y;
        }

        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (!Local(text, position, camera, out var p)) return -1;
            var info = text.textInfo;
            for (int l = 0; l < info.linkCount; l++)
            {
                var link = info.linkInfo[l];
                for (int i = link.linkTextfirstCharacterIndex; i < link.linkTextfirstCharacterIndex + link.linkTextLength && i < info.characterCount; i++)
                {
                    if (Inside(info.characterInfo[i], p)) return l;
                }
            }
            return -1;
        }
    }
}
