/*
 * Manages the profile screen's two button menus (main and account) and shows or hides buttons by
 * connection state, registration state and platform. Awake wires each button either to a signal or
 * to the AccountController and StatisticsController on the same GameObject. It subscribes to
 * connection, olympiad and auth changes. Each of these updates a cached flag and then calls
 * ToggleDependentElements, which recomputes visibility from all flags at once, so it does not
 * matter which event arrives first. A hidden five-tap gesture on the logo reveals the activation
 * button. OnDestroy removes the same four subscriptions.
 */
using Core.Books;
using Core.Common;
using Core.PF;
using Core.Signals;
using Core.UI;
using Cysharp.Threading.Tasks;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.XR;
using Zenject;

namespace Core.Profile
{
    public class ProfileView: MonoBehaviour
    {

        /// <summary>
        /// Selects which submenu is visible; OpenMenu shows exactly one of the two roots.
        /// </summary>
        private enum ProfileMenu
        {
            Main,
            Account
        }
        
        public GameObject root;
        public GameObject centralBox;
        public GameObject syncRoot;
        public TextMeshProUGUI displayName;
        public TextMeshProUGUI userName;
        public TextMeshProUGUI logoPostscript;
        public Button logoButton;

        [Header("Main menu")]
        public GameObject mainMenuRoot;

        public Button olympiadButton;
        public Button accountButton;
        public Button openStatisticsButton;
        public Button activationButton;
        public Button newsButton;
        public Button chatButton;
        
        [Header("Account menu")]
        public GameObject accountMenuRoot;

        public Button changeDataButton;
        public Button loginButton;
        public Button registerButton;
        public Button logoutButton;
        public Button deleteButton;
        public Button backFromAccountMenu;

        /// <summary>
        /// Defaults to true, so until the first ConnectionSignal the view assumes it is online;
        /// _registered defaults to false, treating the user as anonymous.
        /// </summary>
        private bool _connected = true;
        private bool _registered;
        private bool _showOlympaidButton;

        private AccountController _accountController;
        private StatisticsController _statisticsController;
        private ConnectionSignal _connectionSignal;
        private ProfileToggleOlympiadButtonSignal _profileToggleOlympiadButtonSignal;
        private OlympiadStateChangedSignal _olympiadStateChangedSignal;

        [Inject]
        private PlayfabService _playfab;

        private void OpenMenu(ProfileMenu menu){
            mainMenuRoot.SetActive(menu == ProfileMenu.Main);
            accountMenuRoot.SetActive(menu == ProfileMenu.Account);
        }

        void Awake(){
            // Both controllers must sit on this same GameObject; the button listeners below call
            // them without null checks.
            _statisticsController = GetComponent<StatisticsController>();
            _accountController = GetComponent<AccountController>();

            newsButton.onClick.AddListener(()=> {
                Supyrb.Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.News);
            });

            chatButton.onClick.AddListener(()=> {
                Supyrb.Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.Chat);
            });
            
            accountButton.onClick.AddListener(() => {
                OpenMenu(ProfileMenu.Account);
            });

            backFromAccountMenu.onClick.AddListener(() => {
                OpenMenu(ProfileMenu.Main);
            });

            // Always starts on the main menu, whatever state the scene was saved in.
            OpenMenu(ProfileMenu.Main);


            changeDataButton.onClick.AddListener(()=> {
                _accountController.ShowDataForm(true);
            });

            openStatisticsButton.onClick.AddListener(()=> {
                _statisticsController.ShowStatistics();
            });

            activationButton.onClick.AddListener(()=> {
                _accountController.ShowActivationForm(true);
            });

            loginButton.onClick.AddListener(()=> {
                _accountController.ShowLoginForm(true);
            });

            registerButton.onClick.AddListener(()=> {
                _accountController.ShowRegisterForm(true);
            });

            // Logout and delete only open confirmation prompts; the action itself is left to
            // AccountController.
            logoutButton.onClick.AddListener(_accountController.ShowLogoutPrompt);
            deleteButton.onClick.AddListener(_accountController.ShowDeleteAccountPrompt);

            Supyrb.Signals.Get<ProfileToggleOlympiadButtonSignal>(out _profileToggleOlympiadButtonSignal);
            _profileToggleOlympiadButtonSignal.AddListener(ToggleOlympiadButton);

            olympiadButton.onClick.AddListener(()=> {
                Supyrb.Signals.Get<OlympiadOpenRegistrationSignal>().Dispatch();
            });
            
            // Each call makes a new closure with its own tap counter, so the count is kept per
            // registered listener.
            UnityAction GetLogoButtonListener() 
            {
                // The counter is never reset; taps 1 to 4 log "Press 4..1 times more", and tap 5
                // shows the button. Once the button is visible, further taps only log that it is
                // already shown.
                var tapCount = 0;
                return () => {
                    if(activationButton.gameObject.activeInHierarchy)
                    {
                        Debug.Log($"[ProfileView] Activation button is already visible");
                        return;
                    }
                    tapCount++;
                    if (tapCount >= 5){
                        activationButton.gameObject.SetActive(true);
                        Debug.Log($"[ProfileView] Activation button is visible now");
                        return;
                    }
                    Debug.Log($"[{nameof(ProfileView)}] Press {5 - tapCount} times more to show activation");
                };
            }
            
            Supyrb.Signals.Get<OlympiadStateChangedSignal>(out _olympiadStateChangedSignal);
            _olympiadStateChangedSignal.AddListener(OlympiadStateChanged);
            // Activation is hidden on iPhone, macOS players and Android with XR enabled;
            // ToggleDependentElements repeats this check so those platforms never show it again.
            var isIos = Application.platform == RuntimePlatform.IPhonePlayer;
            var isPc = Application.platform == RuntimePlatform.OSXPlayer;
            var isVrAndroid = Application.platform == RuntimePlatform.Android && XRSettings.enabled;
            if (isIos || isPc || isVrAndroid)
            {
                activationButton.gameObject.SetActive(false);
            }
            Supyrb.Signals.Get<ConnectionSignal>(out _connectionSignal);
            _connectionSignal.AddListener(OnConnection);
            // Unlike the signal listeners, this event subscription is removed in OnDestroy without
            // a null guard.
            _playfab.AuthDataChanged += OnAuthDataChanged;
            // The logo button is optional; without it the tap gesture is simply unavailable.
            if (logoButton != null)
            {
                logoButton.onClick.AddListener(GetLogoButtonListener());
            }
        }

        private void OlympiadStateChanged(OlympiadStateChangedSignal.Status status)
        {
            // Account-changing buttons are clickable only when the olympiad status is Finished;
            // any other status disables them while they stay visible.
            var buttonsEnabled = status == OlympiadStateChangedSignal.Status.Finished;
            loginButton.interactable = buttonsEnabled;
            registerButton.interactable = buttonsEnabled;
            logoutButton.interactable = buttonsEnabled;
            deleteButton.interactable = buttonsEnabled;
        }

        void OnConnection(bool connected){
            _connected = connected;
            ToggleDependentElements();
        }

        /// <summary>
        /// A missing auth value counts as not registered, the same as an anonymous login.
        /// </summary>
        void OnAuthDataChanged(Opt<PlayfabAuthData> opt){
            opt.Match(
                (data) => _registered = !data.IsAnonymous, 
                () => _registered = false
            );
            ToggleDependentElements();
        }

        /// <summary>
        /// Recomputes every dependent button from the cached flags; for example, registered but
        /// offline hides the user name, data, login, register, logout and delete entries.
        /// </summary>
        void ToggleDependentElements(){

            var registered = _registered;
            var connected = _connected;

            userName.gameObject.SetActive(registered && connected);
            changeDataButton.gameObject.SetActive(registered && connected);
            loginButton.gameObject.SetActive(!registered && connected);
            registerButton.gameObject.SetActive(!registered && connected);
            logoutButton.gameObject.SetActive(registered && connected);
            deleteButton.gameObject.SetActive(registered && connected);
            // The olympiad button needs both the olympiad signal and a connection.
            olympiadButton.gameObject.SetActive(_showOlympaidButton && connected);

            var isIos = Application.platform == RuntimePlatform.IPhonePlayer;
            var isPc = Application.platform == RuntimePlatform.OSXPlayer;
            var isVrAndroid = Application.platform == RuntimePlatform.Android && XRSettings.enabled;
            
            // On other platforms the activation button follows the connection, so it appears
            // whenever the device is online, whether or not the logo was tapped.
            if (!isIos && !isPc && !isVrAndroid)
            {
                activationButton.gameObject.SetActive(connected);
            }
        }

        void ToggleOlympiadButton(bool enable)
        {
            _showOlympaidButton = enable;
            ToggleDependentElements();
        }

        void OnDestroy()
        {
            _connectionSignal?.RemoveListener(OnConnection);
            _profileToggleOlympiadButtonSignal?.RemoveListener(ToggleOlympiadButton);
            _olympiadStateChangedSignal?.RemoveListener(OlympiadStateChanged);
            _playfab.AuthDataChanged -= OnAuthDataChanged;
        }
    }
}
