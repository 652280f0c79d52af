/*
 * Holds the hint panel and its label; the panel starts hidden on Awake, and IsActive mirrors the
 * last visibility actually applied.
 */
using TMPro;
using UnityEngine;

namespace Core.UI
{
    public class ScrollHintView : MonoBehaviour
    {
        public GameObject panel;
        [SerializeField] private TextMeshProUGUI _label;

        public bool IsActive { get; private set; }

        void Awake()
        {
            panel.SetActive(false);
            IsActive = false;
        }

        public void SetActive(bool val)
        {
            // Without a panel the call is ignored and IsActive keeps its previous value.
            if (panel == null)
            {
                return;
            }
                
            panel.SetActive(val);
            IsActive = val;
        }
        
        public void SetText(string text)
        {
            _label.text = text;
        }

        internal string GetText()
        {
            return _label.text;
        }
    }
}
