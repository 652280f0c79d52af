/*
 * Holds the prompt's UI references and exposes small setters that the controller drives. Awake
 * starts with the panel and error text hidden, so nothing shows until the toggle signal arrives.
 */
using Core.Signals;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.DevelopersMode
{
    public class DevelopersModeView : MonoBehaviour
    {
        public GameObject root;
        public Button confirmButton;
        public Button rejectButton;
        public TMP_InputField passwordInput;
        public TextMeshProUGUI errorText;

        private void Awake()
        {
            root.SetActive(false);
            errorText.gameObject.SetActive(false);
            
            // Selecting the password field dispatches a keyboard signal carrying the field's
            // object and a middle anchor.
            passwordInput.onSelect.AddListener(_ =>
                Supyrb.Signals.Get<KeyboardOpenSignal>().Dispatch(passwordInput.gameObject, KeyboardAnchorType.Middle));
        }
        
        public void SetActivePanel(bool val)
        {
            root.SetActive(val);
        }

        public void ShowErrorText(bool val, string description = "")
        {
            errorText.gameObject.SetActive(val);
            // Called with false and no description, it also resets the text to the default
            // argument.
            errorText.text = description;
        }

        public void ClearPassword()
        {
            passwordInput.text = "";
        }
    }
}
