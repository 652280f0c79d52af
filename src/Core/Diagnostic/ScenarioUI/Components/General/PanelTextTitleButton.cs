/*
 * Sets a title and a bold text label. The button is public and gets no listener here, so callers
 * attach their own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Core.Diagnostic.ScenarioUI.Components.General
{
    public class PanelTextTitleButton : MonoBehaviour
    {
        public TextMeshProUGUI labelTitleText;
        public TextMeshProUGUI labelText;

        public Button button;

        public void SetText(string text, string titleText)
        {
            labelText.text = text;
            labelTitleText.text = titleText;
            labelText.fontStyle = FontStyles.Bold;
        }
    }
}
