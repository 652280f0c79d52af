/*
 * Holds the hint's panel, skip button and label. The panel starts hidden in Awake, and SetActive
 * keeps IsActive matching the panel's active state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI.MessageHint
{
    public class MessageHintView : MonoBehaviour
    {
        public GameObject panel;
        public Button skipButton;

        [SerializeField]
        private TextMeshProUGUI _label;

        public bool IsActive { get; private set; }

        private void Awake()
        {
            panel.SetActive(false);
            IsActive = false;
        }

        public void SetActive(bool val)
        {
            panel.SetActive(val);
            IsActive = val;
        }

        public void SetText(string text)
        {
            _label.text = text;
        }
    }
}
