/*
 * Holds the feedback panel's widgets as public fields for FeedbackController to wire and read.
 * Init, called from the controller's Awake, makes selecting either text field dispatch a
 * keyboard-open signal anchored at the center.
 */
#pragma warning disable 0649
using Core.Signals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Feedback
{
    using Signals = Supyrb.Signals;

    public class FeedbackView : MonoBehaviour
    {
        public GameObject root;

        public Button sendReport;
        public TMP_InputField subjectInputField;
        public TMP_InputField messageInput;
        public TMP_Dropdown sendingMethodDropdown;
        public GameObject screenshotRoot;
        public RawImage screenshotPreview;


        [SerializeField] 
        public Button closeButton;

        public void Init()
        {
            subjectInputField.onSelect.AddListener((_) =>
            {
                Signals.Get<KeyboardOpenSignal>().Dispatch(subjectInputField.gameObject, KeyboardAnchorType.Center);
            });
            
            messageInput.onSelect.AddListener((_) =>
            {
                Signals.Get<KeyboardOpenSignal>().Dispatch(messageInput.gameObject, KeyboardAnchorType.Center);
            });

        }

        /// <summary>
        /// Shows or hides the panel by toggling root, the object whose transform the controller
        /// also hands to the main menu as the popup transform.
        /// </summary>
        public void SetActivePanel(bool val)
        {
            root.SetActive(val);
        }
    }
}
