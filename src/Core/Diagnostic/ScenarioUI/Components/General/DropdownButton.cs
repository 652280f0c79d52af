/*
 * A dropdown header that toggles open and closed, swaps its icon and shows or hides the
 * CheckBoxButton items in its set. Pressed flips the state and then calls onPress.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Diagnostic.ScenarioUI.Components.General
{
    public class DropdownButton : MonoBehaviour
    {
        public Action onPress;
        public Button button;
        public Image icon;
        public TextMeshProUGUI label;
        private bool _isOpened = false;

        [SerializeField]
        private Sprite _closedSprite;
        [SerializeField]
        private Sprite _openedSprite;

        private HashSet<CheckBoxButton> _items = new HashSet<CheckBoxButton>();
        private object _value;

        public object Value
        {
            get => _value;
            set => _value = value;
        }

        public void SetText(string text)
        {
            label.text = text;
        }

        /// <summary>
        /// Every item follows the open state, so closing hides all of them.
        /// </summary>
        public void Select(bool val)
        {
            _isOpened = val;
            icon.sprite = val ? _openedSprite : _closedSprite;

            foreach (var item in _items)
            {
                item.gameObject.SetActive(val);
            }
        }

        /// <summary>
        /// Items are changed only when the dropdown is open. A closed dropdown that is shown again
        /// keeps its items hidden.
        /// </summary>
        public void SetVisible(bool val)
        {
            this.gameObject.SetActive(val);

            if (_isOpened)
            {
                foreach (var item in _items)
                {
                    item.gameObject.SetActive(val);
                }
            }
        }

        private void Awake()
        {
            button.onClick.AddListener(() => { Pressed(); });
        }

        private void Pressed()
        {
            if (_isOpened)
            {
                Select(false);
            }
            else
            {
                Select(true);
            }

            // Runs after the new state is applied, so handlers see the updated icon and items.
            onPress?.Invoke();
        }
    }
}
