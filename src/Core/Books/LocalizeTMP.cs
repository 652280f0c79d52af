/*
 * Writes the localized text for key into a TextMeshProUGUI on the same GameObject. It does this
 * once on Awake and again each time TextData.RefreshTranslation fires, and it unsubscribes on
 * destroy.
 */
using TMPro;
using UnityEngine;

namespace Core.Books
{
    [DisallowMultipleComponent]
    public class LocalizeTMP : MonoBehaviour
    {
        public string key;
        private TextMeshProUGUI _txtTmp;

        private void Awake()
        {
            // Without the text component it returns before subscribing, so OnDestroy must skip
            // unsubscribing in that case.
            if (!TryGetComponent(out _txtTmp))
            {
                Debug.LogError(name + " has no TextMeshProUGUI component!");
                return;
            }

            TextData.RefreshTranslation += SetTxt;
            SetTxt();
        }

        private void SetTxt()
        {
            // A missing key or unloaded TextData gives an empty string rather than an error.
            _txtTmp.text = TextData.Get(key);
        }

        private void OnDestroy()
        {
            // Unsubscribes only if Awake ran and subscribed, matching the early return above.
            if (!didAwake || _txtTmp == null)
            {
                return;
            }

            TextData.RefreshTranslation -= SetTxt;
        }
    }
}
