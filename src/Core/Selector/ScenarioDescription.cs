/*
 * Shows a scenario description on an RTL TextMeshPro component and makes embedded links clickable.
 * SetDescription rewrites each backtick-delimited title and URL pair into a TextMeshPro link tag
 * whose ID is a hash of the title, keeping the URL under that ID. OnPointerClick finds the link
 * under the pointer and opens the stored URL.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Core.Common;
using Cysharp.Threading.Tasks;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Core.Selector
{
    public class ScenarioDescription : MonoBehaviour, IPointerClickHandler
    {
        private RTLTextMeshPro _scenarioDescription;
        
        private readonly Dictionary<int, string> _urlList = new Dictionary<int, string>();

        public void OnPointerClick(PointerEventData eventData)
        {
            var linkIndex = TMP_TextUtilities.FindIntersectingLink
                (_scenarioDescription, eventData.position, eventData.pressEventCamera);

            // -1 means the click hit no link.
            if (linkIndex == -1)
                return;

            var linkInfo = _scenarioDescription.textInfo.linkInfo[linkIndex];
            var stringID = linkInfo.GetLinkID();
            Application.OpenURL(GetLinkURL(stringID));
        }

        public void SetDescription(string description, string patientInfo)
        {
            _urlList.Clear();

            // The component is fetched lazily; without one the method returns having only cleared
            // the URL map.
            if (!_scenarioDescription)
                _scenarioDescription = GetComponent<RTLTextMeshPro>();

            if (!_scenarioDescription)
                return;

            // Cleared before the validity check so an invalid description leaves the text blank.
            _scenarioDescription.text = string.Empty;

            if (!description.IsCorrect())
                return;

            var result = description + "\n\n\n" + patientInfo;
            _scenarioDescription.text = result;

            // Captures the text between backticks: for "`Guide`page`" the title is Guide and the
            // URL is page.
            var regex = new Regex("`([^`]+)`([^`]+)`");
            var matches = regex.Matches(description);

            foreach (Match match in matches)
            {
                var title = match.Groups[1].Value;
                var url = match.Groups[2].Value;
                var linkID = AddURL(title, url);

                var group = match.Groups[0].Value;
                // Matches come from description but are replaced in result; IndexOf finds the
                // first remaining occurrence, so repeated identical pairs are replaced one per
                // iteration.
                var index = result.IndexOf(group, System.StringComparison.Ordinal);
                result = result.Remove(index, group.Length).Insert(index, FormatLink(linkID, title));
            }

            _scenarioDescription.text = result;
        }

        public async UniTaskVoid UpdateLtrOrderInRtl()
        {
            await UniTask.Yield();
            if (SessionData.Get(SessionData.Key.IsRtlLanguage, false)) _scenarioDescription.FixLtrSubstringsOrder();
        }

        private string FormatLink(int linkID, string text)
        {
            // A missing key and a stored URL of "_" both count as absent and leave the plain
            // title.
            var urlExists = _urlList.GetValueOrDefault(linkID, "_") != "_";

            return urlExists
                ? $"<link=\"{linkID}\"><color=#4a60d7><u>\n{text}\n</u></color></link>"
                : text;
        }

        private int AddURL(string text, string url)
        {
            // Equal titles hash to the same ID and TryAdd keeps the first URL, so every link with
            // that title opens the first one.
            var linkID = TMP_TextUtilities.GetSimpleHashCode(text);
            _urlList.TryAdd(linkID, url);

            return linkID;
        }

        private string GetLinkURL(string stringID)
        {
            // int.Parse throws on a non-numeric link ID; an unknown ID yields an empty string for
            // OpenURL.
            var linkID = int.Parse(stringID);

            return _urlList.TryGetValue(linkID, out var url) ? url : string.Empty;
        }
    }
}
