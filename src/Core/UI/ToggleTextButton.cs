/*
 * ToggleButton with a text label that SetText replaces and the inspector shows.
 */
using Alchemy.Inspector;
using TMPro;
using UnityEngine;

namespace Core.UI
{
    public class ToggleTextButton : ToggleButton
    {
        [SerializeField]
        private TextMeshProUGUI titleTmp = null!;

        [ShowInInspector]
        private string Text => titleTmp.text;

        public void SetText(string text)
        {
            titleTmp.text = text;
        }
    }
}
