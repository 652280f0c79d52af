/*
 * A single text label whose weight is set on every call.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Core.Diagnostic.ScenarioUI.Components.General
{
    public class PanelText : MonoBehaviour
    {
        public TextMeshProUGUI label;

        /// <summary>
        /// Both branches set the style, so a reused label drops any earlier bold.
        /// </summary>
        public void SetText(string text, bool isBold)
        {
            label.text = text;
            if (isBold)
            {
                label.fontStyle = FontStyles.Bold;
            }
            else
            {
                label.fontStyle = FontStyles.Normal;
            }
        }
    }
}
