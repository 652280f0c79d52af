/*
 * Carries a title, a click listener and an optional extra action to be applied to a TextButton or
 * to any setter.
 */
using System;
using UnityEngine.Events;

namespace Core.UI
{
    public class TextButtonConfig
    {
        private readonly string _title;
        private readonly UnityAction _click;
        private readonly Action _externalClick;

        public TextButtonConfig(string title, UnityAction click, Action externalClick = null)
        {
            _title = title;
            _click = click;
            _externalClick = externalClick;
        }

        public void ApplyTo(TextButton textButton)
        {
            // Existing listeners are removed first, so applying a config again replaces the click
            // instead of adding to it.
            textButton.btn.onClick.RemoveAllListeners();
            textButton.btn.onClick.AddListener(_click);

            textButton.tmp.text = _title;

            textButton.ExternalClickAction = _externalClick;
        }

        /// <summary>
        /// Hands the three values to a caller-supplied setter instead of a TextButton.
        /// </summary>
        public void ApplyTo(Action<string, UnityAction, Action> applier)
        {
            applier.Invoke(_title, _click, _externalClick);
        }
    }
}
