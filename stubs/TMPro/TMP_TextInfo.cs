// Stand-in for TMPro.TMP_TextInfo and the per-character, line, word and link records: a plain stand-in
// written from this program's callers. Filled by TMP_Text's simple layout.
using System.Text;
using UnityEngine;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int stringLength;
        public TMP_TextElementType elementType;
        public int lineNumber;
        public int pageNumber;
        public int vertexIndex;
        public bool isVisible;
        public float pointSize;
        public float scale;
        public FontStyles style;
        public Color32 color;
        public float origin;
        public float xAdvance;
        public float ascender;
        public float descender;
        public float baseLine;
        public Vector3 bottomLeft;
        public Vector3 topLeft;
        public Vector3 topRight;
        public Vector3 bottomRight;
    }

    public struct TMP_LineInfo
    {
        public int characterCount;
        public int visibleCharacterCount;
        public int spaceCount;
        public int firstCharacterIndex;
        public int firstVisibleCharacterIndex;
        public int lastCharacterIndex;
        public int lastVisibleCharacterIndex;
        public float length;
        public float lineHeight;
        public float ascender;
        public float baseline;
        public float descender;
        public float width;
        public HorizontalAlignmentOptions alignment;
    }

    public struct TMP_WordInfo
    {
        public TMP_Text textComponent;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public int characterCount;
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;

        public string GetLinkID() { return linkId ?? string.Empty; }
    }

    /// <summary>
    /// This stub has no meshInfo array, so no vertex data is kept per material, unlike TextMesh
    /// Pro's TMP_TextInfo.
    /// </summary>
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int spriteCount;
        public int spaceCount;
        public int wordCount;
        public int linkCount;
        public int lineCount;
        public int pageCount;
        public int materialCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_WordInfo[] wordInfo = new TMP_WordInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];

        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }

        public void Clear()
        {
            characterCount = spriteCount = spaceCount = wordCount = linkCount = lineCount = pageCount = 0;
        }
    }
}
