/*
 * Fills one report line with text, text color, an icon sprite and a background tint. ResetRow
 * hides both icons.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.ReportViewer
{
    public class Row : MonoBehaviour
    {
        public TextMeshProUGUI _descriptionLabel;
        public Image           _icon;
        public Image           _iconNotInTime;

        public List<Image> _backgroundList;

        public void Init(string text, Sprite sprite, Color textColor, Color backgroundColor, bool enableIcon, bool isNotInTime)
        {
            _descriptionLabel.text  =  text;
            _descriptionLabel.color =  textColor;
            _icon.sprite            =  sprite;

            foreach (var image in _backgroundList)
            {
                image.color = backgroundColor;
            }

            _icon.enabled = enableIcon;

            // This code only ever turns the not-in-time icon on, never off, so a reused row needs
            // ResetRow first to clear an earlier flag. The icon shows only when the main icon is
            // enabled too.
            if (isNotInTime)
                _iconNotInTime.enabled = enableIcon;
        }

        public void ResetRow()
        {
            _icon.enabled         = false;
            _iconNotInTime.enabled = false;
        }
    }
}
