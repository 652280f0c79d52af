/*
 * Shows a label on a button and forwards clicks to a supplied callback, sizing its layout height
 * to the label's preferred text height plus a fixed margin.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Physiology.Internal
{
    public class ActionButton : MonoBehaviour
    {
        private const float PreferredHeightAdjustment = 40f;

        [SerializeField] private Button button;
        [SerializeField] private TextMeshProUGUI labelTMP;
        [SerializeField] private LayoutElement layoutElement;

        public void Init(string label, Action onClick)
        {
            button.onClick.AddListener(() => { onClick?.Invoke(); });
            labelTMP.text = label;
        }

        private void OnEnable()
        {
            // The height is measured only on enable, so label text set while the button is active
            // is not remeasured until it is re-enabled.
            layoutElement.preferredHeight = labelTMP.GetPreferredValues().y + PreferredHeightAdjustment;
        }
    }
}
