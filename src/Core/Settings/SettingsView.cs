/*
 * Holds the settings panel's UI references, assigned in the Inspector and read by
 * SettingsController. Its Awake hides the object that contains the server dropdown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Settings
{
    public class SettingsView : MonoBehaviour
    {
        public GameObject root;
        public Transform contentRoot;
        
        public TMP_Dropdown langDropdown;

        public Toggle profModeTgl;
        public TextMeshProUGUI versionTxt;
        public Button dbUpdateButton;
        public Toggle developerModeTgl;
        public Toggle disableDiagnoses;
        public TMP_Dropdown doctorVoiceDropdown;
        public Button btnClearCache;
        public Button btnCopyDeviceId;
        public Button btnVersion;
        
        public TextMeshProUGUI deviceIdTxt;
        public Toggle showLoadingLog;

        public TMP_Dropdown serverDropdown;
        public TMP_Dropdown unitTypesDropdown;

        private void Awake()
        {
            // Deactivating the parent hides the dropdown together with everything else under that
            // parent.
            serverDropdown?.transform.parent.gameObject.SetActive(false);
        }
    }
}
