/*
 * Sets a title and a text label. Only the text is forced to bold, and the title keeps its authored
 * style.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Core.Diagnostic.ScenarioUI.Components.General
{
    public class PanelTextAndTitle : MonoBehaviour
    {
        public TextMeshProUGUI labelTitleText;
        public TextMeshProUGUI labelText;

        public void SetText(string text, string titleText)
        {
            labelText.text = text;
            labelTitleText.text = titleText;
            labelText.fontStyle = FontStyles.Bold;
        }
    }
}
