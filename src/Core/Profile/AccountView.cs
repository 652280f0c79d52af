/*
 * Drives the account forms (profile data, activation, login, registration and password reset),
 * which all share one canvas. Awake wires every input field: on select it dispatches a
 * KeyboardOpenSignal anchored below the field, and the email, reset and activation fields have
 * spaces stripped as the user types. It also sets up the password reveal buttons and the
 * dialog-name preference, and hides the canvas and some form roots at start. Each Show method
 * turns the canvas and its own form root on or off together, so only one form should be open at a
 * time. SetKeyInfo fills the activation form's device, key and date labels.
 */
using Core.Books;
using Core.Common;
using Core.PF;
using Core.Prefetch;
using Core.Signals;
using Core.UI;
using Cysharp.Threading.Tasks;
using EmailValidation;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LoginResult = PlayFab.ClientModels.LoginResult;

namespace Core.Profile
{
    public class AccountView : MonoBehaviour
    {
        public GameObject canvas;

        [Header("Data Form")] public GameObject dataRoot;

        public Button closeData;
        /// <summary>
        /// Written back into displayNameInput when the data form is closed, so edits that were not
        /// submitted are dropped.
        /// </summary>
        [HideInInspector] public string displayNamePreviousValue;
        public TMP_InputField displayNameInput;

        public Toggle useNameInDialog;
        public Button dataSubmit;

        [Header("Activation Form")] public GameObject activationRoot;

        public TMP_InputField activationInput;
        public TextMeshProUGUI deviceInfo;
        public TextMeshProUGUI keyInfo;
        public TextMeshProUGUI dateInfo;
        public Button activationSubmit;
        public Button closeActivation;
        public Button identificatorInvisibleButton;

        [Header("Login Form")] public GameObject loginRoot;

        public TMP_InputField emailLoginInput;
        public TMP_InputField passwordLoginInput;
        public Button showPwdLoginButton;
        public Button loginSubmit;
        public Button loginResetPwdButton;
        public Button closeLogin;

        [Header("Register Form")] public GameObject registerRoot;
        public TMP_InputField usernameRegisterInput;
        public TMP_InputField emailRegisterInput;
        public TMP_InputField passwordRegisterInput;
        public TMP_InputField repeatPasswordRegisterInput;
        public Button showPwdRegisterButton;
        public Button registerSubmit;
        public Button closeRegister;

        [Header("Password visibility icons")] public Sprite passwordVisibleIcon;
        public Sprite passwordInvisibleIcon;

        [Header("Reset Password Form")] public GameObject resetPwdRoot;
        public TMP_InputField resetPwdInput;
        public Button resetPwdSubmit;
        public Button closeResetPwd;

        /// <summary>
        /// Listeners are registered before any state is restored, and the toggle's initial state is
        /// applied without notify so that startup does not write to PlayerPrefs.
        /// </summary>
        private void Awake()
        {
            // Each selected field sends its own GameObject with a BELOW anchor, so whatever
            // handles the signal can place the on-screen keyboard relative to that field.
            activationInput.onSelect.AddListener(_ =>
            {
                Supyrb.Signals.Get<KeyboardOpenSignal>().Dispatch(activationInput.gameObject, KeyboardAnchorType.BELOW);
            });
            emailLoginInput.onSelect.AddListener(_ =>
            {
                Supyrb.Signals.Get<KeyboardOpenSignal>().Dispatch(emailLoginInput.gameObject, KeyboardAnchorType.BELOW);
            });
            passwordLoginInput.onSelect.AddListener(_ =>
            {
                Supyrb.Signals.Get<KeyboardOpenSignal>().Dispatch(passwordLoginInput.gameObject, KeyboardAnchorType.BELOW);
            });
            displayNameInput.onSelect.AddListener(_ =>
            {
                Supyrb.Signals.Get<KeyboardOpenSignal>().Dispatch(displayNameInput.gameObject, KeyboardAnchorType.BELOW);
            });
            emailRegisterInput.onSelect.AddListener(_ =>
            {
                Supyrb.Signals.Get<KeyboardOpenSignal>().Dispatch(emailRegisterInput.gameObject, KeyboardAnchorType.BELOW);
            });
            passwordRegisterInput.onSelect.AddListener(_ =>
            {
                Supyrb.Signals.Get<KeyboardOpenSignal>().Dispatch(passwordRegisterInput.gameObject, KeyboardAnchorType.BELOW);
            });
            repeatPasswordRegisterInput.onSelect.AddListener(_ =>
            {
                Supyrb.Signals.Get<KeyboardOpenSignal>().Dispatch(repeatPasswordRegisterInput.gameObject, KeyboardAnchorType.BELOW);
            });
            usernameRegisterInput.onSelect.AddListener(_ =>
            {
                Supyrb.Signals.Get<KeyboardOpenSignal>().Dispatch(usernameRegisterInput.gameObject, KeyboardAnchorType.BELOW);
            });
            resetPwdInput.onSelect.AddListener(_ =>
            {
                Supyrb.Signals.Get<KeyboardOpenSignal>().Dispatch(resetPwdInput.gameObject, KeyboardAnchorType.BELOW);
            });
            emailRegisterInput.onValueChanged.AddListener((value) =>
            {
                emailRegisterInput.text = value.Replace(" ", "");
            });
            emailLoginInput.onValueChanged.AddListener((value) =>
            {
                emailLoginInput.text = value.Replace(" ", "");
            });
            resetPwdInput.onValueChanged.AddListener((value) =>
            {
                resetPwdInput.text = value.Replace(" ", "");
            });
            activationInput.onValueChanged.AddListener((value) =>
            {
                activationInput.text = value.Replace(" ", "");
            });
           
            
            // Only the canvas, the data root and the login root are hidden here; the activation,
            // register and reset roots keep their scene state until their Show method is called.
            canvas.SetActive(false);
            dataRoot.SetActive(false);
            loginRoot.SetActive(false);

            // Null key and date hide both info rows and clear the activation input, while the
            // device label is still filled in.
            SetKeyInfo(null, null);

            showPwdLoginButton.onClick.AddListener(() =>
            {
                // reveal is true when the field is currently masked; one click unmasks it and
                // shows the "invisible" icon, and the next click reverses both.
                var reveal = passwordLoginInput.contentType == TMP_InputField.ContentType.Password;
                passwordLoginInput.contentType = reveal ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
                // Changing contentType alone does not redraw text already in the field, so the
                // label is refreshed to apply or remove the masking.
                passwordLoginInput.ForceLabelUpdate();
                showPwdLoginButton.targetGraphic.GetComponent<Image>().sprite =
                    reveal ? passwordInvisibleIcon : passwordVisibleIcon;
            });

            showPwdRegisterButton.onClick.AddListener(() =>
            {
                var reveal = passwordRegisterInput.contentType == TMP_InputField.ContentType.Password;
                passwordRegisterInput.contentType = reveal ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
                passwordRegisterInput.ForceLabelUpdate();
                // The repeat field follows the same state as the password field, so both are
                // masked or both are shown together.
                repeatPasswordRegisterInput.contentType = reveal ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
                repeatPasswordRegisterInput.ForceLabelUpdate();
                showPwdRegisterButton.targetGraphic.GetComponent<Image>().sprite =
                    reveal ? passwordInvisibleIcon : passwordVisibleIcon;
            });

            // Stored as 1 or 0 under USE_NAME_IN_DIALOG and saved at once; when the key is
            // missing, the default of 0 leaves the toggle off.
            useNameInDialog.onValueChanged.AddListener(val =>
            {
                PlayerPrefs.SetInt("USE_NAME_IN_DIALOG", val ? 1 : 0);
                PlayerPrefs.Save();
            });
            useNameInDialog.SetIsOnWithoutNotify(PlayerPrefs.GetInt("USE_NAME_IN_DIALOG", 0) == 1);

            // Copies the login email into the reset field, so the reset form opens already filled
            // with the address the user typed.
            emailLoginInput.onValueChanged.AddListener((value) =>
            {
                resetPwdInput.text = value;
            });
        }

        /// <summary>
        /// Opens or closes the profile data form; the submit button is hidden each time, so it
        /// stays hidden until other code shows it again.
        /// </summary>
        public void ShowDataForm(bool val)
        {
            canvas.SetActive(val);
            dataRoot.SetActive(val);
            dataSubmit.gameObject.SetActive(false);

            // When the form is closing, the name field goes back to the last stored value.
            if (val) return;

            displayNameInput.text = displayNamePreviousValue;
        }

        public void ShowActivationForm(bool val)
        {
            canvas.SetActive(val);
            activationRoot.SetActive(val);
        }

        public void ShowLoginForm(bool val)
        {
            canvas.SetActive(val);
            loginRoot.SetActive(val);
        }

        public void ShowRegisterForm(bool val)
        {
            canvas.SetActive(val);
            registerRoot.SetActive(val);
        }

        public void ShowResetPwdForm(bool val)
        {
            canvas.SetActive(val);
            resetPwdRoot.SetActive(val);
        }

        /// <summary>
        /// Fills the activation form labels; a null or empty key or date hides that label's parent
        /// row.
        /// </summary>
        public void SetKeyInfo(string key, string date)
        {
            activationInput.text = null;
            keyInfo.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(key));
            dateInfo.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(date));

            var identificator = SessionData.DeviceUid;
            // Shows only the last 12 characters of the device id; for a 36-character id this is
            // characters 24 to 35.
            deviceInfo.text = identificator.Substring(identificator.Length - 12);
            // The key is shown as a tail after an ellipsis, for example "ABCD" appears as
            // "...ABCD".
            keyInfo.text = "..." + key;
            dateInfo.text = date;
        }
    }
}
