/*
 * Stores a button's title, click handler and optional external action, and copies them onto a
 * TextButton when applied.
 */
using System;
using Core.UI;
using UnityEngine.Events;

namespace Core.Abcde.UniversalPanel
{
    public class TextButtonConfigs
    {
        private readonly string _title;
        private readonly UnityAction _click;
        private readonly Action _externalClick;

        public TextButtonConfigs(string title, UnityAction click, Action externalClick = null)
        {
            _title = title;
            _click = click;
            _externalClick = externalClick;
        }

        public void ApplyTo(TextButton textButton)
        {
            // Existing listeners are removed first, so applying configs repeatedly to a reused
            // button leaves only this click handler.
            textButton.btn.onClick.RemoveAllListeners();
            textButton.btn.onClick.AddListener(_click);
            textButton.tmp.text = _title;
            textButton.ExternalClickAction = _externalClick;
        }
    }
}
