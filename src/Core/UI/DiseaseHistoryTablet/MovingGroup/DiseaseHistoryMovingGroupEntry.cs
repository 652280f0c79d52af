/*
 * Titled group of text lines and buttons. Each text id maps to one text object plus the list of
 * strings shown in it. SetText replaces the list, SetTextItem appends and shows "title: a, b", and
 * RemoveTextItem removes a string or destroys the line. Buttons are keyed by id and added only
 * once.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Core.UI.DiseaseHistoryTablet.MovingGroup
{
    public class DiseaseHistoryMovingGroupEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI titleTmp;
        [SerializeField] private TextMeshProUGUI groupTextItemPrefab;
        [SerializeField] private TextButton groupButtonItemPrefab;
        
        private readonly Dictionary<string, (TextMeshProUGUI item, List<string> strings)> _items = new();
        private readonly Dictionary<string, TextButton> _buttons = new();

        public void SetTitle(string title)
        {
            // Puts a blank line above the title.
            titleTmp.text = '\n' + title;
        }

        public void SetText(string id, string text)
        {
            if (_items.TryGetValue(id, out var value))
            {
                value.strings.Clear();
                value.strings.Add(text);
                value.item.text = string.Join(" ", value.strings);
            }
            else
            {
                var item = Instantiate(groupTextItemPrefab, transform, false);
                item.text = text;
                _items.Add(id, (item, new List<string>(){ text }));
            }
        }
        
        public void SetTextItem(string id, string title, string text)
        {
            if (_items.TryGetValue(id, out var value))
            {
                // Duplicates are kept. For example, adding "a" twice under "Pain" shows "Pain: a,
                // a".
                value.strings.Add(text);
                value.item.text = title + ": "  + string.Join(", ", value.strings);
            }
            else
            {
                var item = Instantiate(groupTextItemPrefab, transform, false);
                item.text = title + ": " + text;
                _items.Add(id, (item, new List<string>(){ text }));
            }
        }
        
        public void RemoveTextItem(string id, string title, string text)
        {
            if (!_items.TryGetValue(id, out var value))
                return;
            
            // When one string remains, the line is destroyed without comparing it to text.
            if (value.strings.Count == 1)
            {
                Destroy(value.item.gameObject);
                _items.Remove(id);
            }
            else
            {
                if (!value.strings.Contains(text))
                    return;
            
                // List.Remove drops only the first matching string.
                value.strings.Remove(text);
                value.item.text = title + ": "  + string.Join(", ", value.strings);;
            }
        }

        public bool SetButtonItem(string buttonName, string buttonId, Action onClick)
        {
            // An existing id returns false and keeps its old button, label and listener.
            if (_buttons.TryGetValue(buttonId, out _))
                return false;
            
            var item = Instantiate(groupButtonItemPrefab, transform, false);
            item.btn.onClick.AddListener(() => onClick?.Invoke());
            item.tmp.text = buttonName;
            _buttons.Add(buttonId, item);

            return true;
        }
    }
}
