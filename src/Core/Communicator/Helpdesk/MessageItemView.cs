using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Core.Common;
using Core.Signals;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Supyrb;

namespace Core.Communicator.Helpdesk
{
	using Signals = Supyrb.Signals;

	public class MessageItemView : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField]
		private VerticalLayoutGroup verticalLayoutGroup;
		[SerializeField]
		private TextMeshProUGUI messageTmp;
		[SerializeField]
		private Button openImageButton;
		[SerializeField]
		private TextMeshProUGUI dateTimeTmp;

		private readonly Dictionary<int, string> _urlList = new Dictionary<int, string>();

		public void Init(string message, bool fromUser, string dateTime, Action onOpenImage)
		{
			SetMessage(message);
			
			var rightToLeft = SessionData.Get<bool>(SessionData.Key.RightToLeft);
			if (rightToLeft)
			{
				// In right-to-left layouts the sides swap, so the user's own messages align left.
				verticalLayoutGroup.childAlignment = fromUser ? TextAnchor.UpperLeft : TextAnchor.UpperRight;
			}
			else
			{
				verticalLayoutGroup.childAlignment = fromUser ? TextAnchor.UpperRight : TextAnchor.UpperLeft;
			}

			dateTimeTmp.text = dateTime;

			if (onOpenImage != null)
			{
				openImageButton.gameObject.SetActive(true);
				
				openImageButton.onClick.AddListener(() => onOpenImage());
			}
		}

		private void SetMessage(string message)
		{
			_urlList.Clear();
			messageTmp.text = string.Empty;
			
			// Removes "<!--INTERNAL:...:INTERNAL-->" blocks, lazily and across line breaks, before
			// the IsCorrect check runs on what remains.
			message = Regex.Replace(message, "<!--INTERNAL:.*?:INTERNAL-->", "", RegexOptions.Singleline);

			if (!message.IsCorrect())
			{
				return;
			}

			messageTmp.text = message;
			
			foreach (Match match in Regex.Matches(message, @"#([^#]+)#([^#]+)#"))
			{
				var url = match.Groups[1].Value;
				var text = match.Groups[2].Value;
				var urlID = AddURL(url, url);
				messageTmp.text = messageTmp.text.Remove(messageTmp.text.IndexOf(match.Groups[0].Value, StringComparison.Ordinal), match.Groups[0].Value.Length)
					.Insert(messageTmp.text.IndexOf(match.Groups[0].Value, StringComparison.Ordinal), FormatLink(urlID, text));
			}

			message = messageTmp.text;

			var offset = 0;
			// The first alternative matches links made above, so their URLs are not wrapped again;
			// only bare URLs set group 1.
			foreach (Match match in Regex.Matches(message, @"<link=""[^""]*"">.*?</link>|(https?|medus):\/\/[^\s]+", RegexOptions.Singleline))
			{
				if (!match.Groups[1].Success)
				{
					continue;
				}

				var url = match.Groups[0].Value;
				var urlID = AddURL(url, url);
				var link = FormatLink(urlID, url);

				// The match indexes come from the unmodified string, so offset adds the length
				// each earlier replacement added: for a 10-character URL turned into a
				// 60-character link, later indexes shift by 50.
				messageTmp.text = messageTmp.text.Remove(match.Index + offset, url.Length)
					.Insert(match.Index + offset, link);
				offset += link.Length - url.Length;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// Returns -1 when the click is not on a link.
			var index = TMP_TextUtilities.FindIntersectingLink(messageTmp, eventData.position, eventData.pressEventCamera);
			if (index == -1)
			{
				return;
			}

			var linkInfo = messageTmp.textInfo.linkInfo[index];
			var id = linkInfo.GetLinkID();
			var url = GetLinkURL(id);
			
			if (url.StartsWith("medus://"))
			{
				Signals.Get<OpenDeepLinkInternalSignal>().Dispatch(url);
			}
			else
			{
				Application.OpenURL(url);
			}
		}

		private static string FormatLink(int linkID, string text)
		{
			return $"<link=\"{linkID}\"><#4a60d7><u>{text}</u></color></link>";
		}

		private int AddURL(string text, string url)
		{
			// The same text always gives the same id, and TryAdd keeps the first URL if two texts
			// share an id.
			var linkID = TMP_TextUtilities.GetSimpleHashCode(text);
			_urlList.TryAdd(linkID, url);
			return linkID;
		}

		private string GetLinkURL(string stringID)
		{
			int linkID = int.Parse(stringID);
			
			// An id not found in the map yields an empty string.
			return _urlList.TryGetValue(linkID, out var url) ? url : string.Empty;
		}
	}
}
