/*
 * Sets an action row's title label and shows an empty string when given null.
 */
using TMPro;
using UnityEngine;

namespace Core.ReportViewer
{
    public class RowAction : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text titleText;

        public void Setup(string text)
        {
            text ??= string.Empty;
            titleText.text = text;
        }
    }
}
