// Stand-in for RTLTMPro.RTLSupport: a plain stand-in written from this program's callers.
// Turns right-to-left text (Hebrew, Arabic, Persian) from reading order into the left-to-right display
// order a text component lays out: per line, runs of left-to-right text (Latin letters, numbers, and the
// neutral characters between them) keep their order while the runs and the right-to-left characters are
// reversed; rich-text tags stay whole and tag pairs are swapped back into open-before-close order.
// Digits become Persian or Arabic-Indic digits unless numbers are preserved. No letter shaping is done.
using System.Collections.Generic;
using System.Text;

namespace RTLTMPro
{
    public static class RTLSupport
    {
        private struct Token
        {
            public string Text;
            public bool Tag;
            public int Kind; // 1 right-to-left, 2 left-to-right, 0 neutral
        }

        public static bool IsRTLCharacter(char c)
        {
            return (c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF');
        }

        public static bool IsRTLInput(string input)
        {
            if (string.IsNullOrEmpty(input)) return false;
            foreach (char c in input) if (IsRTLCharacter(c)) return true;
            return false;
        }

        // Returns the display-order text; each left-to-right run is added to ltrSubstrings as
        // (end, start), both inclusive indices into the returned text.
        public static string GetRtlSubstrings(string input, bool farsi, bool fixTextTags, bool preserveNumbers, List<(int, int)> ltrSubstrings)
        {
            if (string.IsNullOrEmpty(input)) return input ?? string.Empty;
            var output = new StringBuilder(input.Length);
            var lines = input.Split('\n');
            for (int l = 0; l < lines.Length; l++)
            {
                if (l > 0) output.Append('\n');
                FixLine(lines[l], farsi, fixTextTags, preserveNumbers, output, ltrSubstrings);
            }
            return output.ToString();
        }

        private static List<Token> Tokenize(string line, bool fixTextTags, bool preserveNumbers, bool farsi)
        {
            var tokens = new List<Token>();
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                int close = fixTextTags && c == '<' ? line.IndexOf('>', i + 1) : -1;
                if (close > i + 1)
                {
                    tokens.Add(new Token { Text = line.Substring(i, close - i + 1), Tag = true });
                    i = close;
                    continue;
                }
                if (char.IsDigit(c) && c <= '9' && !preserveNumbers) c = (char)((farsi ? '\u06F0' : '\u0660') + (c - '0'));
                int kind = IsRTLCharacter(c) && !char.IsDigit(c) ? 1 : char.IsLetterOrDigit(c) ? 2 : 0;
                tokens.Add(new Token { Text = c.ToString(), Kind = kind });
            }
            return tokens;
        }

        private static void FixLine(string line, bool farsi, bool fixTextTags, bool preserveNumbers, StringBuilder output, List<(int, int)> ltrSubstrings)
        {
            var tokens = Tokenize(line, fixTextTags, preserveNumbers, farsi);
            // Neutral characters and tags between two left-to-right tokens join their run.
            var ltr = new bool[tokens.Count];
            int lastLtr = -1;
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i].Kind == 1) lastLtr = -1;
                if (tokens[i].Kind != 2) continue;
                for (int k = lastLtr < 0 ? i : lastLtr; k <= i; k++) ltr[k] = true;
                lastLtr = i;
            }
            // Display order: walk the runs from the end; left-to-right runs keep their inner order.
            var order = new List<int>(tokens.Count);
            var runs = new List<(int first, int last)>();
            for (int i = tokens.Count - 1; i >= 0; i--)
            {
                if (!ltr[i])
                {
                    order.Add(i);
                    continue;
                }
                int start = i;
                while (start > 0 && ltr[start - 1]) start--;
                runs.Add((order.Count, order.Count + i - start));
                for (int k = start; k <= i; k++) order.Add(k);
                i = start;
            }
            var texts = new string[tokens.Count];
            for (int i = 0; i < tokens.Count; i++) texts[i] = tokens[i].Text;
            SwapReversedTagPairs(tokens, order, texts);
            int baseIndex = output.Length;
            var offsets = new int[order.Count + 1];
            for (int p = 0; p < order.Count; p++)
            {
                offsets[p] = output.Length - baseIndex;
                output.Append(texts[order[p]]);
            }
            offsets[order.Count] = output.Length - baseIndex;
            if (ltrSubstrings == null) return;
            foreach (var (first, last) in runs)
            {
                ltrSubstrings.Add((baseIndex + offsets[last + 1] - 1, baseIndex + offsets[first]));
            }
        }

        // A tag pair whose opening tag now comes after its closing tag has its two texts exchanged.
        private static void SwapReversedTagPairs(List<Token> tokens, List<int> order, string[] texts)
        {
            var position = new int[tokens.Count];
            for (int p = 0; p < order.Count; p++) position[order[p]] = p;
            var open = new List<int>();
            for (int i = 0; i < tokens.Count; i++)
            {
                if (!tokens[i].Tag) continue;
                string t = tokens[i].Text;
                if (!t.StartsWith("</"))
                {
                    open.Add(i);
                    continue;
                }
                string name = TagName(t);
                for (int k = open.Count - 1; k >= 0; k--)
                {
                    if (TagName(tokens[open[k]].Text) != name) continue;
                    int o = open[k];
                    open.RemoveAt(k);
                    if (position[o] > position[i])
                    {
                        texts[o] = tokens[i].Text;
                        texts[i] = tokens[o].Text;
                    }
                    break;
                }
            }
        }

        private static string TagName(string tag)
        {
            int start = tag.StartsWith("</") ? 2 : 1;
            int end = start;
            while (end < tag.Length && (char.IsLetterOrDigit(tag[end]) || tag[end] == '-' || tag[end] == '#')) end++;
            return tag.Substring(start, end - start).ToLowerInvariant();
        }
    }
}
