/*
 * Shows a policy sentence in a TextMeshPro label with one underlined, clickable link, and opens
 * that link's URL when it is clicked. Awake fetches the text and reads the URL for the current
 * language from injected title data. It stores the URL under its hash and swaps the first
 * angle-bracketed span for a TMP link tag carrying that hash. OnPointerClick finds the link under
 * the pointer, parses the hash back and looks up the URL.
 */
using System.Collections.Generic;
using Core.Books;
using Core.Common;
using Core.PF.TitleData;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace CoreNonVr.Policy
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class PolicyTextWithLink : MonoBehaviour, IPointerClickHandler
    {
        [Inject] private readonly PlayfabTitleData _titleData;
        [Inject] private readonly Language _language;
        
        /// <summary>
        /// Maps each link ID, the hash of its URL, to the URL; filled in Awake and read on click.
        /// </summary>
        private readonly Dictionary<int, string> _urlList = new Dictionary<int, string>();
        
        private TextMeshProUGUI _tmp;

        private void Awake()
        {
            _tmp = GetComponent<TextMeshProUGUI>();
            // Cleared first so the label stays blank when no text is found.
            _tmp.text = string.Empty;
            string text = TextData.Get(619);
            if (text.IsNullOrEmpty())
                return;
            string url = GetLinkUrl();
            int hashCode = AddURL(url);
            int beginTagPosition = text.IndexOf('<');
            int endTagPosition = text.IndexOf('>');
            // The text must hold a '<' before a '>'; "Read <policy> now" gives positions 5 and 12,
            // span "<policy>" and link text "policy".
            string strBetweenTags = text.Substring(beginTagPosition, endTagPosition - beginTagPosition + 1);
            string urlText = strBetweenTags.Substring(1, strBetweenTags.Length - 2);
            text = text.Replace(strBetweenTags, FormatLink(hashCode, urlText));
            _tmp.text = text;
        }

        private int AddURL(string url)
        {
            int hashCode = TMP_TextUtilities.GetSimpleHashCode(url);
            // If a hash repeats, the first URL stored is kept.
            _urlList.TryAdd(hashCode, url);
            return hashCode;
        }

        private string GetLinkUrl()
        {
            var configuration = _titleData.Configurations["Policy"];
            // The JSON maps a server key to a map of language code to URL.
            var linksByServers = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(configuration);
            var links = linksByServers["RuMedius"];
            return links[_language.CurrentLanguage.LanguageCode];
        }
        
        private static string FormatLink(int linkID, string urlText) => $"<link=\"{linkID}\"><u>{urlText}</u></link>";

        public void OnPointerClick(PointerEventData eventData)
        {
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(_tmp, eventData.position, eventData.pressEventCamera);
            if (linkIndex == -1)
                return;
            TMP_LinkInfo linkInfo = _tmp.textInfo.linkInfo[linkIndex];
            // The ID is the decimal hash written by FormatLink, so it parses back to a dictionary
            // key.
            int linkID = int.Parse(linkInfo.GetLinkID());
            string url = _urlList.TryGetValue(linkID, out string value) ? value : string.Empty;
            Application.OpenURL(url);
        }
    }
}
