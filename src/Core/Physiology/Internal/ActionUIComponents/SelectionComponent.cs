/*
 * Creates one toggle per option from the prefab inside either the vertical or the horizontal
 * ToggleGroup, and hides the other group. Each toggle is kept with its option Id. AddListener,
 * called after Init, makes each toggle report its Id when it switches on.
 */
using System;
using System.Collections.Generic;
using Core.Physiology.Internal.Models.Action;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Physiology.Internal.ActionUIComponents
{
    /// <summary>
    /// Editor row that picks one option from a group of toggles laid out vertically or
    /// horizontally; listeners get the Id of the option switched on.
    /// </summary>
    public class SelectionComponent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI titleTMP;
        [SerializeField] private ToggleGroup verticalGroup;
        [SerializeField] private ToggleGroup horizontalGroup;
        [SerializeField] private Toggle togglePrefab;

        /// <summary>
        /// Init only appends, so a second Init adds toggles beside the existing ones, and
        /// AddListener wires all of them.
        /// </summary>
        private readonly List<(Toggle toggle, string optionId)> _toggles = new List<(Toggle, string)>();

        public SelectionComponent Init(bool vertical, IReadOnlyList<ComplexActionParameterBaseOptionModel> options, string selectedOptionId, string title)
        {
            titleTMP.text = title;

            var group = vertical ? verticalGroup : horizontalGroup;
            verticalGroup.gameObject.SetActive(vertical);
            horizontalGroup.gameObject.SetActive(!vertical);
            // Once a toggle is on, the user cannot switch the group to having none on.
            group.allowSwitchOff = false;

            foreach (var option in options)
            {
                var toggle = Instantiate(togglePrefab, group.transform, false);
                toggle.gameObject.SetActive(true);
                var label = toggle.GetComponentInChildren<TMP_Text>();
                if (label != null)
                    label.text = option.Name;
                // Set without notify so setup fires no callbacks. If no option matches
                // selectedOptionId, every toggle starts off.
                toggle.SetIsOnWithoutNotify(option.Id == selectedOptionId);
                toggle.group = group;
                _toggles.Add((toggle, option.Id));
            }

            return this;
        }

        public SelectionComponent AddListener(Action<string> onOptionSelected)
        {
            foreach (var (toggle, optionId) in _toggles)
            {
                toggle.onValueChanged.AddListener(isOn =>
                {
                    // Switching one toggle on turns the previous one off; only the one turning on
                    // reports, so each choice gives a single callback.
                    if (isOn)
                        onOptionSelected?.Invoke(optionId);
                });
            }

            return this;
        }
    }
}
