/*
 * Shows text in a TextMeshPro label whose layout height follows the text, and turns every http or
 * https address in it into a clickable link. ChangeText rewrites each address into a link tag
 * whose id is a hash of the URL, and records the id → URL pair in _urlList. OnPointerClick later
 * reads the clicked tag's id back through that map and opens the URL. Clicks that miss a link are
 * passed to a Toggle above the panel, so the panel can sit inside a toggle without swallowing its
 * clicks.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CoreNonVr.FlashCards.Internal
{
    public class DynamicHeightTextPanel : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private TextMeshProUGUI tmp;
        [SerializeField] private LayoutElement layoutElement;

        /// <summary>
        /// Maps a link id (the TMP simple hash of the URL) to its URL. It is cleared on every text
        /// change, so ids only resolve against the current text.
        /// </summary>
        private readonly Dictionary<int, string> _urlList = new ();
        
        public void SetText(string text, float padding)
        {
            ChangeText(text);

            ChangeSize(padding);
        }
        
        public async UniTask<float> SetTextAsync(string text, float padding = 0)
        {
            ChangeText(text);

            // Unlike SetText, this measures the height one frame after the text is set, and
            // returns that height including padding.
            return await ChangeSizeAsync(padding);
        }

        public string GetText()
        {
            return tmp.text;
        }

        private async UniTask<float> ChangeSizeAsync(float padding)
        {
            await UniTask.DelayFrame(1);
            return ChangeSize(padding);
        }

        private float ChangeSize(float padding)
        {
            // The needed height is the text's preferred height plus padding, written to the
            // LayoutElement so the parent layout sizes the panel to fit. For example, 140
            // preferred plus 20 padding gives 160.
            var neededHeight = tmp.GetPreferredValues().y + padding;
            layoutElement.preferredHeight = neededHeight;
            return neededHeight;
        }

        public void ChangeColor(Color color)
        {
            tmp.color = color;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            var linkIndex = TMP_TextUtilities.FindIntersectingLink(tmp, eventData.position, eventData.pressEventCamera);
            
            if (linkIndex != -1)
            {
                var linkInfo = tmp.textInfo.linkInfo[linkIndex];
                var id = linkInfo.GetLinkID();
                
                Application.OpenURL(GetLinkURL(id));
                return;
            }

            //propagate right
            var toggle = GetComponentInParent<Toggle>();
            if (toggle == null)
            {
                return;
            }
            
            // SendMessage calls OnPointerClick on the components of the toggle's GameObject,
            // including the Toggle itself, with the same event data.
            toggle.SendMessage("OnPointerClick", eventData);
        }

        private void ChangeText(string text)
        {
            _urlList.Clear();
            
            // The pattern runs from the scheme up to the next whitespace, so any trailing
            // punctuation becomes part of the URL.
            foreach (Match match in Regex.Matches(text, "(?:http|https):\\/\\/[\\S]*"))
            {
                var urlId = AddURL(match.Value);
                
                // Finds the first occurrence in the text as already rewritten by earlier
                // iterations, and swaps it for the formatted link.
                var indexOfMatch = text.IndexOf(match.Value, System.StringComparison.Ordinal);
                text = text.Remove(indexOfMatch, match.Value.Length).Insert(indexOfMatch, FormatLink(urlId, match.Value));
            }
            
            tmp.text = text;
        }

        private static string FormatLink(int linkID, string link)
        {
            return $"<link=\"{linkID}\"><#4a60d7><u>{link}</u></color></link>";
        }

        private int AddURL(string url)
        {
            var hashCode = TMP_TextUtilities.GetSimpleHashCode(url);
            // TryAdd keeps the first URL stored under a hash, so a repeated URL reuses one entry.
            _urlList.TryAdd(hashCode, url);
            return hashCode;
        }

        private string GetLinkURL(string stringID)
        {
            // The id is the decimal hash that FormatLink wrote into the tag. An id missing from
            // the map yields an empty string.
            var id = int.Parse(stringID);
            if (!_urlList.TryGetValue(id, out var url))
            {
                return string.Empty;
            }

            return url;
        }
    }
}
