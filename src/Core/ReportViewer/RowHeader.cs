/*
 * Shows a header label wrapped in a rich-text color tag, a percentage label and a bar icon. The
 * plain title is kept in labelHeaderText so the color can be changed later without stacking tags.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.ReportViewer
{
    public class RowHeader : MonoBehaviour
    {
        public TextMeshProUGUI _labelHeader;
        public TextMeshProUGUI _labelPercentage;
        public Image           _icon;
        public Image           _iconBar;

        public string labelHeaderText;
        
        public void Init(string textHeader, Color colorTextHeader)
        {
            labelHeaderText = textHeader;
            
            UpdateHeaderColor(colorTextHeader);
            UpdatePercentageText(string.Empty);
        }
        
        public void Init(string text, string percentage, string color)
        {
            labelHeaderText = text;
            
            UpdateHeaderColor(color);
            UpdatePercentageText(percentage);
        }

        public void UpdatePercentageText(string textPercentage)
        {
            _labelPercentage.text = textPercentage;
        }
        /// <summary>
        /// hexColor must omit '#', because the tag adds it. For example, Color.red becomes "FF0000"
        /// through ToHtmlStringRGB, giving "&lt;color=#FF0000&gt;Title&lt;/color&gt;".
        /// </summary>
        public void UpdateHeaderColor(string hexColor)
        {
            _labelHeader.text = $"<color=#{hexColor}>" + labelHeaderText + "</color>";
        }

        private void UpdateHeaderColor(Color color)
        {
            var hexColor = ColorUtility.ToHtmlStringRGB(color);
            UpdateHeaderColor(hexColor);
        }

        public void UpdateIconBar(Sprite sprite)
        {
            _iconBar.sprite = sprite;
        }
    }
}
