/*
 * Fills a TMP dropdown with option names and keeps their Ids in a parallel list, so a chosen index
 * maps back to an Id. Init builds both lists; AddIdListener then reports the Id of each new
 * choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Physiology.Internal.Models.Action;
using TMPro;
using UnityEngine;

namespace Core.Physiology.Internal.ActionUIComponents
{
    /// <summary>
    /// Editor row that picks one option from a dropdown; listeners get the option's Id.
    /// </summary>
    public class DropdownComponent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI titleTMP;
        [SerializeField] private TMP_Dropdown dropdown;

        /// <summary>
        /// Index i of the dropdown matches _optionIds[i], because both are built from the same
        /// options in the same order.
        /// </summary>
        private List<string> _optionIds = new List<string>();

        public DropdownComponent Init(IReadOnlyList<ComplexActionParameterBaseOptionModel> options, string selectedOptionId, string title)
        {
            if (titleTMP != null)
                titleTMP.text = title;

            _optionIds = options.Select(o => o.Id).ToList();
            dropdown.ClearOptions();
            dropdown.AddOptions(options.Select(o => o.Name).ToList());
            // When selectedOptionId is not found, IndexOf gives -1 and the first option is shown.
            // The value is set without notify, so listeners do not fire during setup.
            dropdown.SetValueWithoutNotify(Math.Max(_optionIds.IndexOf(selectedOptionId), 0));
            dropdown.RefreshShownValue();
            return this;
        }

        public DropdownComponent AddIdListener(Action<string> onOptionSelected)
        {
            dropdown.onValueChanged.AddListener(index =>
            {
                // Indexes outside the Id list are ignored.
                if (index >= 0 && index < _optionIds.Count)
                    onOptionSelected?.Invoke(_optionIds[index]);
            });
            return this;
        }
    }
}
