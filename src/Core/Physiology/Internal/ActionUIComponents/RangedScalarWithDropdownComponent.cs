using System;
using System.Collections.Generic;
using Core.Physiology.Internal.Models.Action;
using TMPro;
using UnityEngine;

namespace Core.Physiology.Internal.ActionUIComponents
{
    /// <summary>
    /// Editor row for a number with a unit: a ranged scalar beside a unit dropdown. The value is
    /// not converted when the unit changes.
    /// </summary>
    public class RangedScalarWithDropdownComponent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI titleTMP;
        [SerializeField] private RangedScalarComponent rangedScalar;
        [SerializeField] private DropdownComponent unitDropdown;

        public RangedScalarWithDropdownComponent Init(double min, double value, double max,
            IReadOnlyList<ComplexActionParameterBaseOptionModel> units, string selectedUnitId, string title)
        {
            if (titleTMP != null)
                titleTMP.text = title;

            rangedScalar.Init(min, value, max, title);
            unitDropdown.Init(units, selectedUnitId, string.Empty);
            return this;
        }

        public RangedScalarWithDropdownComponent AddListeners(Action<double> onValueChanged, Action<string> onUnitChanged,
            Action onEditStarted, Action onEditEnded)
        {
            rangedScalar.AddListener(onValueChanged, onEditStarted, onEditEnded);
            unitDropdown.AddIdListener(onUnitChanged);
            return this;
        }
    }
}
