/*
 * Shows a hint text with plus signs removed and activates its own object; the label is the first
 * child TextMeshProUGUI found on Awake.
 */
using TMPro;
using UnityEngine;

namespace Core.UI
{
    public class WallHint : MonoBehaviour
    {
        private TextMeshProUGUI _txtHint;

        void Awake()
        {
            _txtHint = GetComponentInChildren<TextMeshProUGUI>();
        }

        public void ShowHint(string val)
        {
            // Null or whitespace text is assigned unchanged.
            if (!string.IsNullOrWhiteSpace(val))
            {
                val = val.Replace("+", "");
            }

            if (_txtHint != null)
            {
                _txtHint.text = val;
            }

            gameObject.SetActive(true);
        }
    }
}
