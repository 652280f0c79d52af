/*
 * Keeps a title checkbox and its child checkboxes in step. Toggling the title sets every child,
 * and a change to any child updates the title.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Diagnostic
{
    public class CheckboxGroup : MonoBehaviour
    {
        [SerializeField]
        private Checkbox titleCheckbox;
        [SerializeField]
        private List<Checkbox> checkboxes;
        private void Awake()
        {
            titleCheckbox.toggle.onValueChanged.AddListener(OnValueChanged);

            foreach (var checkbox in checkboxes)
            {
                checkbox.toggle.onValueChanged.AddListener(OnChildValueChanged);
            }
        }

        void OnValueChanged(bool value)
        {
            foreach (var checkbox in checkboxes)
            {
                checkbox.toggle.isOn = value;
            }
        }

        void OnChildValueChanged(bool value)
        {
            // The title turns on only when all children are on. Setting it runs OnValueChanged,
            // which finds every child already on.
            if (value)
            {
                foreach (var checkbox in checkboxes)
                {
                    if (!checkbox.toggle.isOn)
                        return;
                }
                titleCheckbox.toggle.isOn = true;
            }
            else
            {
                if(titleCheckbox.toggle.isOn)
                {
                    // The listener is detached while the title is unchecked. Otherwise
                    // OnValueChanged would uncheck all the other children along with it.
                    titleCheckbox.toggle.onValueChanged.RemoveListener(OnValueChanged);
                    titleCheckbox.toggle.isOn = false;
                    titleCheckbox.toggle.onValueChanged.AddListener(OnValueChanged);
                }
            }
        }
    }
}
