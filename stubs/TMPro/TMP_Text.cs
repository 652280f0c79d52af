// Stand-in for TMPro.TMP_Text: a plain stand-in written from this program's callers.
// Keeps the text and its settings. Rich-text tags are parsed (styles, colour, size, links, line breaks,
// noparse, sprites, case) and the text is laid out simply, with no font: every glyph is half the point
// size wide (a space a quarter), lines are 1.2 point sizes high, and words wrap at the rect's width.
// That layout fills textInfo, the preferred and rendered sizes and the character boxes used for hit tests.
// TEXT_CHANGED_EVENT is raised when the text regenerates (each frame it changed, or on ForceMeshUpdate).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private const float LineHeightFactor = 1.2f;
        private const char SpriteChar = '\uE000';

        protected string m_text = string.Empty;
        private float _fontSize = 36f;
        private float _fontSizeMin = 18f;
        private float _fontSizeMax = 72f;
        private bool _autoSizing;
        private FontStyles _fontStyle = FontStyles.Normal;
        private TextAlignmentOptions _alignment = TextAlignmentOptions.TopLeft;
        private bool _richText = true;
        private bool _parseCtrlCharacters = true;
        private bool _wordWrap = true;
        private bool _rightToLeft;
        private int _maxVisibleCharacters = 99999;
        private int _maxVisibleWords = 99999;
        private int _maxVisibleLines = 99999;
        private int _firstVisibleCharacter;
        private float _characterSpacing;
        private float _wordSpacing;
        private float _lineSpacing;
        private Vector4 _margin;
        private TMP_TextInfo _textInfo;
        private bool _layoutStale = true;
        private bool _overflowing;
        private Vector2 _rendered;

        public event Action<TMP_TextInfo> OnPreRenderText;

        public bool havePropertiesChanged { get; set; }

        public virtual string text
        {
            get { return m_text; }
            set
            {
                value = value ?? string.Empty;
                if (m_text == value) return;
                m_text = value;
                OnTextSettingChanged();
            }
        }

        public void SetText(string sourceText) { text = sourceText; }

        public override Color color
        {
            get { return base.color; }
            set { if (base.color != value) { base.color = value; OnTextSettingChanged(); } }
        }
        public float fontSize { get { return _fontSize; } set { Set(ref _fontSize, value); } }
        public FontStyles fontStyle { get { return _fontStyle; } set { Set(ref _fontStyle, value); } }
        public TextAlignmentOptions alignment { get { return _alignment; } set { Set(ref _alignment, value); } }

        public HorizontalAlignmentOptions horizontalAlignment
        {
            get { return (HorizontalAlignmentOptions)((int)_alignment & 0xFF); }
            set { alignment = (TextAlignmentOptions)(((int)_alignment & 0xFF00) | (int)value); }
        }

        public VerticalAlignmentOptions verticalAlignment
        {
            get { return (VerticalAlignmentOptions)((int)_alignment & 0xFF00); }
            set { alignment = (TextAlignmentOptions)(((int)_alignment & 0xFF) | (int)value); }
        }

        public TMP_TextInfo textInfo { get { EnsureLayout(); return _textInfo; } }

        public virtual float preferredWidth { get { return GetPreferredValues(m_text, float.PositiveInfinity, float.PositiveInfinity).x; } }
        public virtual float preferredHeight { get { return GetPreferredValues().y; } }

        // Width without wrapping; height wrapped at the rect's width, as the text would show.
        public Vector2 GetPreferredValues() { return GetPreferredValues(m_text, WrapWidth(), float.PositiveInfinity); }

        /// <summary>
        /// The height argument is not used here, so it has no effect on the result, whereas
        /// TextMesh Pro passes both width and height into its layout.
        /// </summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var wrapAt = width - _margin.x - _margin.z;
            var unwrapped = Measure(Parse(text ?? string.Empty), float.PositiveInfinity, _fontSize);
            var wrapped = Measure(Parse(text ?? string.Empty), wrapAt, _fontSize);
            return new Vector2(unwrapped.x + _margin.x + _margin.z, wrapped.y + _margin.y + _margin.w);
        }

        /// <summary>
        /// Both arguments are ignored in this stub: the text is always parsed and laid out again,
        /// even on an inactive object, whereas TextMesh Pro skips inactive objects unless
        /// ignoreActiveState is set.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            _layoutStale = true;
            EnsureLayout();
            havePropertiesChanged = false;
            OnPreRenderText?.Invoke(_textInfo);
            TMPro_EventManager.ON_TEXT_CHANGED(this);
        }

        public void UpdateFontAsset() { OnTextSettingChanged(); }

        protected void OnTextSettingChanged()
        {
            havePropertiesChanged = true;
            _layoutStale = true;
            SetVerticesDirty();
            SetLayoutDirty();
        }

        private void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnTextSettingChanged();
        }

        public override void Rebuild(CanvasUpdate update)
        {
            bool changed = havePropertiesChanged;
            base.Rebuild(update);
            if (update != CanvasUpdate.PreRender || !changed) return;
            havePropertiesChanged = false;
            OnPreRenderText?.Invoke(textInfo);
            TMPro_EventManager.ON_TEXT_CHANGED(this);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Each visible character becomes a plain quad spanning its advance and line height,
            // with UVs from 0 to 1, where TextMesh Pro draws the glyph from its font atlas.
            vh.Clear();
            var info = textInfo;
            for (int i = 0; i < info.characterCount; i++)
            {
                var c = info.characterInfo[i];
                if (!c.isVisible) continue;
                int start = vh.currentVertCount;
                vh.AddVert(c.bottomLeft, c.color, Vector2.zero);
                vh.AddVert(c.topLeft, c.color, new Vector2(0f, 1f));
                vh.AddVert(c.topRight, c.color, Vector2.one);
                vh.AddVert(c.bottomRight, c.color, new Vector2(1f, 0f));
                vh.AddTriangle(start, start + 1, start + 2);
                vh.AddTriangle(start + 2, start + 3, start);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            OnTextSettingChanged();
        }

        private float WrapWidth()
        {
            float w = rectTransform.rect.width;
            return _wordWrap && w > 0f ? w : float.PositiveInfinity;
        }

        // ---- parsing ----

        private struct Element
        {
            public char Char;
            public int Index;
            public int Length;
            public FontStyles Style;
            public Color32 Color;
            public float SizeScale;
            public bool Sprite;
        }

        private sealed class Parsed
        {
            public readonly List<Element> Elements = new List<Element>();
            public readonly List<TMP_LinkInfo> Links = new List<TMP_LinkInfo>();
        }

        private static readonly HashSet<string> KnownTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "b", "i", "u", "s", "color", "size", "link", "br", "noparse", "sprite", "uppercase", "lowercase", "allcaps",
            "smallcaps", "sup", "sub", "alpha", "align", "font", "font-weight", "mark", "cspace", "indent", "line-height",
            "line-indent", "margin", "margin-left", "margin-right", "mspace", "nobr", "page", "pos", "rotate", "style",
            "voffset", "width", "material", "gradient", "space", "strikethrough", "underline", "a",
        };

        private Parsed Parse(string src)
        {
            var p = new Parsed();
            var styles = new Stack<FontStyles>();
            var colors = new Stack<Color32>();
            var sizes = new Stack<float>();
            FontStyles style = _fontStyle;
            Color32 col = color;
            float scale = 1f;
            int openLink = -1;
            for (int i = 0; i < src.Length; i++)
            {
                char ch = src[i];
                if (_parseCtrlCharacters && ch == '\\' && i + 1 < src.Length && (src[i + 1] == 'n' || src[i + 1] == 't'))
                {
                    Add(p, src[i + 1] == 'n' ? '\n' : '\t', i, 2, style, col, scale, false);
                    i++;
                    continue;
                }
                if (!_richText || ch != '<')
                {
                    Add(p, ch, i, 1, style, col, scale, false);
                    continue;
                }
                int close = src.IndexOf('>', i + 1);
                if (close < 0)
                {
                    Add(p, ch, i, 1, style, col, scale, false);
                    continue;
                }
                string body = src.Substring(i + 1, close - i - 1);
                bool end = body.StartsWith("/", StringComparison.Ordinal);
                string inner = end ? body.Substring(1) : body;
                int cut = inner.IndexOfAny(new[] { '=', ' ' });
                string name = (cut < 0 ? inner : inner.Substring(0, cut)).Trim();
                string value = cut >= 0 && inner[cut] == '=' ? inner.Substring(cut + 1).Trim().Trim('"', '\'') : null;
                bool shortColor = !end && name.StartsWith("#", StringComparison.Ordinal) && TryColor(name, out _);
                if (!shortColor && !KnownTags.Contains(name))
                {
                    Add(p, ch, i, 1, style, col, scale, false);
                    continue;
                }
                if (shortColor)
                {
                    colors.Push(col);
                    TryColor(name, out col);
                }
                else if (!end && name.Equals("noparse", StringComparison.OrdinalIgnoreCase))
                {
                    int stop = src.IndexOf("</noparse>", close + 1, StringComparison.OrdinalIgnoreCase);
                    int last = stop < 0 ? src.Length : stop;
                    for (int k = close + 1; k < last; k++) Add(p, src[k], k, 1, style, col, scale, false);
                    close = stop < 0 ? src.Length - 1 : stop + "</noparse>".Length - 1;
                }
                else
                {
                    ApplyTag(p, src, i, name.ToLowerInvariant(), value, end, ref style, ref col, ref scale, styles, colors, sizes, ref openLink);
                }
                i = close;
            }
            if (openLink >= 0) CloseLink(p, openLink);
            return p;
        }

        private void ApplyTag(Parsed p, string src, int at, string name, string value, bool end, ref FontStyles style, ref Color32 col,
            ref float scale, Stack<FontStyles> styles, Stack<Color32> colors, Stack<float> sizes, ref int openLink)
        {
            FontStyles flag = name switch
            {
                "b" => FontStyles.Bold,
                "i" => FontStyles.Italic,
                "u" or "underline" => FontStyles.Underline,
                "s" or "strikethrough" => FontStyles.Strikethrough,
                "uppercase" or "allcaps" => FontStyles.UpperCase,
                "lowercase" => FontStyles.LowerCase,
                "smallcaps" => FontStyles.SmallCaps,
                "sup" => FontStyles.Superscript,
                "sub" => FontStyles.Subscript,
                "mark" => FontStyles.Highlight,
                _ => FontStyles.Normal,
            };
            if (flag != FontStyles.Normal)
            {
                if (end) style = styles.Count > 0 ? styles.Pop() : _fontStyle;
                else
                {
                    styles.Push(style);
                    style |= flag;
                }
                return;
            }
            // Tags in KnownTags with no case here, such as align, font, pos, page, indent or
            // line-height, are removed from the text and change nothing, whereas TextMesh Pro
            // applies them.
            switch (name)
            {
                case "br":
                    Add(p, '\n', at, 4, style, col, scale, false);
                    break;
                case "color":
                    if (end) col = colors.Count > 0 ? colors.Pop() : (Color32)color;
                    else
                    {
                        colors.Push(col);
                        if (value != null && TryColor(value, out var c)) col = c;
                    }
                    break;
                case "size":
                    if (end) scale = sizes.Count > 0 ? sizes.Pop() : 1f;
                    else
                    {
                        sizes.Push(scale);
                        scale = SizeScale(value, scale);
                    }
                    break;
                case "sprite":
                    if (!end) Add(p, SpriteChar, at, 0, style, col, scale, true);
                    break;
                case "link":
                    if (openLink >= 0) CloseLink(p, openLink);
                    openLink = -1;
                    if (!end)
                    {
                        string id = value ?? string.Empty;
                        int idStart = src.IndexOf(id, at, StringComparison.Ordinal);
                        p.Links.Add(new TMP_LinkInfo
                        {
                            textComponent = this,
                            linkId = id,
                            hashCode = TMP_TextUtilities.GetSimpleHashCode(id),
                            linkIdFirstCharacterIndex = idStart,
                            linkIdLength = id.Length,
                            linkTextfirstCharacterIndex = p.Elements.Count,
                        });
                        openLink = p.Links.Count - 1;
                    }
                    break;
            }
        }

        private static void CloseLink(Parsed p, int index)
        {
            var l = p.Links[index];
            l.linkTextLength = p.Elements.Count - l.linkTextfirstCharacterIndex;
            p.Links[index] = l;
        }

        private float SizeScale(string value, float current)
        {
            if (string.IsNullOrEmpty(value)) return current;
            var v = value.Trim();
            bool percent = v.EndsWith("%", StringComparison.Ordinal);
            bool em = v.EndsWith("em", StringComparison.OrdinalIgnoreCase);
            v = v.TrimEnd('%').Replace("em", "").Replace("px", "");
            if (!float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) return current;
            if (percent) return n / 100f;
            if (em) return n;
            if (value.StartsWith("+", StringComparison.Ordinal) || value.StartsWith("-", StringComparison.Ordinal)) return (_fontSize * current + n) / Mathf.Max(_fontSize, 0.01f);
            return n / Mathf.Max(_fontSize, 0.01f);
        }

        private static bool TryColor(string value, out Color32 c)
        {
            c = new Color32(255, 255, 255, 255);
            switch (value.ToLowerInvariant())
            {
                case "white": return true;
                case "black": c = new Color32(0, 0, 0, 255); return true;
                case "red": c = new Color32(255, 0, 0, 255); return true;
                case "green": c = new Color32(0, 255, 0, 255); return true;
                case "blue": c = new Color32(0, 0, 255, 255); return true;
                case "yellow": c = new Color32(255, 255, 0, 255); return true;
                case "orange": c = new Color32(255, 128, 0, 255); return true;
                case "purple": c = new Color32(160, 32, 240, 255); return true;
            }
            if (!value.StartsWith("#", StringComparison.Ordinal)) return false;
            var hex = value.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                var sb = new StringBuilder();
                foreach (var h in hex) sb.Append(h).Append(h);
                hex = sb.ToString();
            }
            if (hex.Length != 6 && hex.Length != 8) return false;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var n)) return false;
            if (hex.Length == 6) n = (n << 8) | 0xFF;
            c = new Color32((byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n);
            return true;
        }

        private static void Add(Parsed p, char ch, int index, int length, FontStyles style, Color32 col, float scale, bool sprite)
        {
            if ((style & FontStyles.UpperCase) != 0 || (style & FontStyles.SmallCaps) != 0) ch = char.ToUpperInvariant(ch);
            else if ((style & FontStyles.LowerCase) != 0) ch = char.ToLowerInvariant(ch);
            p.Elements.Add(new Element { Char = ch, Index = index, Length = length, Style = style, Color = col, SizeScale = scale, Sprite = sprite });
        }

        // ---- layout ----

        private float Advance(Element e, float size)
        {
            float s = size * e.SizeScale;
            float adv = char.IsWhiteSpace(e.Char) ? s * 0.25f + _wordSpacing * s / 100f : s * 0.5f;
            if (e.Char == '\n') adv = 0f;
            return adv + _characterSpacing * s / 100f;
        }

        // Breaks the elements into lines: a line ends at a line feed, or at the last space before the wrap width.
        private List<(int first, int last)> Lines(Parsed p, float wrapWidth, float size)
        {
            var lines = new List<(int, int)>();
            var els = p.Elements;
            int start = 0;
            float x = 0f;
            int lastSpace = -1;
            for (int i = 0; i < els.Count; i++)
            {
                var e = els[i];
                if (e.Char == '\n')
                {
                    lines.Add((start, i));
                    start = i + 1;
                    x = 0f;
                    lastSpace = -1;
                    continue;
                }
                float adv = Advance(e, size);
                if (!char.IsWhiteSpace(e.Char) && x + adv > wrapWidth + 0.001f && i > start)
                {
                    int breakAt = lastSpace >= start ? lastSpace : i - 1;
                    lines.Add((start, breakAt));
                    start = breakAt + 1;
                    x = 0f;
                    for (int k = start; k < i; k++) x += Advance(els[k], size);
                    lastSpace = -1;
                }
                if (char.IsWhiteSpace(e.Char)) lastSpace = i;
                x += adv;
            }
            if (start < els.Count) lines.Add((start, els.Count - 1));
            return lines;
        }

        private float LineWidth(Parsed p, int first, int last, float size)
        {
            float w = 0f;
            int end = last;
            while (end >= first && char.IsWhiteSpace(p.Elements[end].Char)) end--;
            for (int i = first; i <= end; i++) w += Advance(p.Elements[i], size);
            return w;
        }

        private float LineHeight(Parsed p, int first, int last, float size)
        {
            float scale = 1f;
            for (int i = first; i <= last; i++) scale = i == first ? p.Elements[i].SizeScale : Mathf.Max(scale, p.Elements[i].SizeScale);
            return size * scale * LineHeightFactor + _lineSpacing * size / 100f;
        }

        private Vector2 Measure(Parsed p, float wrapWidth, float size)
        {
            float w = 0f, h = 0f;
            foreach (var (first, last) in Lines(p, wrapWidth, size))
            {
                w = Mathf.Max(w, LineWidth(p, first, last, size));
                h += LineHeight(p, first, last, size);
            }
            return new Vector2(w, h);
        }

        private void EnsureLayout()
        {
            if (!_layoutStale && _textInfo != null) return;
            _layoutStale = false;
            var p = Parse(m_text);
            var r = rectTransform.rect;
            float wrap = _wordWrap && r.width > 0f ? r.width - _margin.x - _margin.z : float.PositiveInfinity;
            float size = _fontSize;
            if (_autoSizing && r.width > 0f && r.height > 0f)
            {
                for (size = _fontSizeMax; size > _fontSizeMin; size -= 1f)
                {
                    var m = Measure(p, wrap, size);
                    if (m.y <= r.height - _margin.y - _margin.w && m.x <= r.width - _margin.x - _margin.z) break;
                }
                size = Mathf.Max(size, _fontSizeMin);
                _fontSize = size;
            }
            BuildInfo(p, r, wrap, size);
        }

        private void BuildInfo(Parsed p, Rect r, float wrap, float size)
        {
            var info = _textInfo ?? new TMP_TextInfo(this);
            _textInfo = info;
            info.Clear();
            var lines = Lines(p, wrap, size);
            var chars = new TMP_CharacterInfo[p.Elements.Count];
            var lineInfo = new TMP_LineInfo[lines.Count];
            var words = new List<TMP_WordInfo>();
            float total = 0f;
            foreach (var (first, last) in lines) total += LineHeight(p, first, last, size);
            var h = horizontalAlignment;
            var v = verticalAlignment;
            float top = v == VerticalAlignmentOptions.Bottom ? r.yMin + _margin.w + total
                : v == VerticalAlignmentOptions.Middle || v == VerticalAlignmentOptions.Geometry || v == VerticalAlignmentOptions.Baseline
                    ? r.center.y + total / 2f
                    : r.yMax - _margin.y;
            float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
            int visibleCount = 0, wordCount = 0;
            for (int li = 0; li < lines.Count; li++)
            {
                var (first, last) = lines[li];
                float lh = LineHeight(p, first, last, size);
                float width = LineWidth(p, first, last, size);
                // Justified and Flush alignments fall through to the left-aligned case here, so
                // their lines are not stretched to the width as TextMesh Pro does.
                float left = h == HorizontalAlignmentOptions.Right ? r.xMax - _margin.z - width
                    : h == HorizontalAlignmentOptions.Center || h == HorizontalAlignmentOptions.Geometry ? r.center.x - width / 2f + (_margin.x - _margin.z) / 2f
                    : r.xMin + _margin.x;
                float x = left;
                var line = new TMP_LineInfo
                {
                    firstCharacterIndex = first, lastCharacterIndex = last, characterCount = last - first + 1,
                    firstVisibleCharacterIndex = -1, lastVisibleCharacterIndex = -1, lineHeight = lh, width = wrap,
                    length = width, ascender = top, descender = top - lh, baseline = top - lh * 0.8f, alignment = h,
                };
                bool inWord = false;
                for (int i = first; i <= last; i++)
                {
                    var e = p.Elements[i];
                    float adv = Advance(e, size);
                    float x0 = _rightToLeft ? left + width - (x - left) - adv : x;
                    float s = size * e.SizeScale;
                    bool blank = char.IsWhiteSpace(e.Char) || char.IsControl(e.Char);
                    if (!blank && !inWord) wordCount++;
                    inWord = !blank;
                    bool visible = !blank && i >= _firstVisibleCharacter && visibleCount < _maxVisibleCharacters
                        && li < _maxVisibleLines && wordCount <= _maxVisibleWords;
                    if (visible) visibleCount++;
                    chars[i] = new TMP_CharacterInfo
                    {
                        character = e.Char, index = e.Index, stringLength = e.Length,
                        elementType = e.Sprite ? TMP_TextElementType.Sprite : TMP_TextElementType.Character,
                        lineNumber = li, pageNumber = 0, vertexIndex = i * 4, isVisible = visible, pointSize = s,
                        scale = e.SizeScale, style = e.Style, color = e.Color, origin = x0, xAdvance = x0 + adv,
                        ascender = top, descender = top - lh, baseLine = line.baseline,
                        bottomLeft = new Vector3(x0, top - lh), topLeft = new Vector3(x0, top),
                        topRight = new Vector3(x0 + adv, top), bottomRight = new Vector3(x0 + adv, top - lh),
                    };
                    if (blank && e.Char == ' ') { line.spaceCount++; info.spaceCount++; }
                    if (visible)
                    {
                        if (line.firstVisibleCharacterIndex < 0) line.firstVisibleCharacterIndex = i;
                        line.lastVisibleCharacterIndex = i;
                        line.visibleCharacterCount++;
                        minX = Mathf.Min(minX, x0); maxX = Mathf.Max(maxX, x0 + adv);
                        minY = Mathf.Min(minY, top - lh); maxY = Mathf.Max(maxY, top);
                    }
                    if (e.Sprite) info.spriteCount++;
                    x += adv;
                }
                lineInfo[li] = line;
                top -= lh;
            }
            CollectWords(chars, words);
            info.characterCount = chars.Length;
            info.characterInfo = chars;
            info.lineCount = lines.Count;
            info.lineInfo = lineInfo;
            info.wordInfo = words.ToArray();
            info.wordCount = words.Count;
            info.linkInfo = p.Links.ToArray();
            info.linkCount = p.Links.Count;
            // The page count is fixed at one here, because page tags and page overflow are not
            // handled, and the material count is fixed at one even when sprites are present,
            // whereas TextMesh Pro counts one material for each font, fallback or sprite asset
            // used.
            info.pageCount = lines.Count > 0 ? 1 : 0;
            info.materialCount = 1;
            _rendered = visibleCount > 0 ? new Vector2(maxX - minX, maxY - minY) : Vector2.zero;
            _overflowing = r.height > 0f && total > r.height - _margin.y - _margin.w + 0.001f;
        }

        private void CollectWords(TMP_CharacterInfo[] chars, List<TMP_WordInfo> words)
        {
            int start = -1;
            for (int i = 0; i <= chars.Length; i++)
            {
                bool letter = i < chars.Length && (char.IsLetterOrDigit(chars[i].character) || chars[i].character == '\'' || chars[i].character == '-');
                if (letter && start < 0) start = i;
                if (!letter && start >= 0)
                {
                    words.Add(new TMP_WordInfo { textComponent = this, firstCharacterIndex = start, lastCharacterIndex = i - 1, characterCount = i - start });
                    start = -1;
                }
            }
        }
    }
}
