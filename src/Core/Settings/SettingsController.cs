/*
 * Drives the settings panel. Awake loads stored preferences into the SettingsView controls, wires
 * their listeners and subscribes to app-wide signals. ApplicationInitializedSignal later runs
 * Init, which fills the dropdowns and registers the panel with the main menu. Preferences live in
 * PlayerPrefs, AppConfig, SessionData and PlayFab user data; developer mode is read from PlayFab
 * when auth data arrives and written back on each switch. Before code sets a dropdown or toggle
 * value, it detaches the listeners or uses SetIsOnWithoutNotify, so the value change does not
 * reach the user handlers. Cache clearing and confirmed language changes end by loading a scene.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.AppConfig;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.License;
using Core.Loading;
using Core.PF;
using Core.PF.TitleData;
using Core.PostProcessing;
using Core.Prefetch;
using Core.S3;
using Core.Signals;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

namespace Core.Settings
{
    using Signals = Supyrb.Signals;

    public class SettingsController : MonoBehaviour
    {
        #region PublicParameters

        [SerializeField] private Sprite mainMenuIcon;

        #endregion


        #region PrivateParameters

        /// <summary>
        /// Awake already reads _appConfig and _playfab, so these fields must be injected before
        /// Awake runs.
        /// </summary>
        [Inject] private readonly BookDatabase _bookDatabase;
        [Inject] private readonly Language _language;
        [Inject] private readonly DbRef _dbRef;
        [Inject] private readonly ActivationService _activationService;
        [Inject] private readonly PlayfabTitleData _titleData;
        [Inject] private readonly PlayfabService _playfab;
        [Inject] private readonly IAddressablesInitializer _addressables;
        [Inject] private readonly ILoading _loading;
        [Inject] private readonly Speaker _speaker;
        [Inject] private readonly PostProcessController _postProcessController;
        [Inject] private readonly AppConfig.AppConfig _appConfig;
        [Inject] private readonly CasePrefetcher _casePrefetcher;

        /// <summary>
        /// The dropdown index of the language in use. ChangeLanguage puts the dropdown back to it,
        /// so the shown choice changes only after a confirmed reload.
        /// </summary>
        private int _currentLanguageIndex;
        /// <summary>
        /// Becomes true once the first PlayFab DEVELOPER_MODE value has been applied. Later auth
        /// changes then only set the toggle to _isDevModeOn, without firing its listener.
        /// </summary>
        private bool _isDevModeDefined;
        private bool _isDevModeOn;

        private DeveloperModeEnabledSignal _developerModeEnabledSignal;
        private ConnectionSignal _connectionSignal;

        private ClearCacheSignal _clearCacheSignal;
        private ApplicationInitializedSignal _applicationInitializedSignal;
        private RefillLanguageDropdownSignal _refillLanguageDropdownSignal;
        private RestartAppBecauseOfLanguageSignal _restartAppBecauseOfLanguageSignal;

        /// <summary>
        /// The same component that Awake asks for the device ID; Init and SetActivePanel forward to
        /// it.
        /// </summary>
        private ISettingsComponentInstaller _components;
        #endregion

        private SettingsView CurrentView { get; set; }

        /// <summary>
        /// A PlayerPrefs int where 1 means diagnoses are disabled; any other value, or a missing
        /// key, reads as enabled.
        /// </summary>
        private const string IsDiagnosesDisabledPlayerPrefsKey = "IsDiagnosesDisabled";

        private void Awake()
        {
            CurrentView = GetComponent<SettingsView>();

            // Stored values are applied before the listeners are added, so restoring them writes
            // nothing back.
            CurrentView.showLoadingLog.isOn = _appConfig.Get(AppConfig.AppConfig.Type.DisplayLoadingLog);
            CurrentView.showLoadingLog.onValueChanged.AddListener(val => _appConfig.Set(AppConfig.AppConfig.Type.DisplayLoadingLog, val));
            
            CurrentView.disableDiagnoses.isOn = PlayerPrefs.GetInt(IsDiagnosesDisabledPlayerPrefsKey, 0) == 1;
            CurrentView.disableDiagnoses.onValueChanged.AddListener(val =>
            { 
                PlayerPrefs.SetInt(IsDiagnosesDisabledPlayerPrefsKey, val ? 1 : 0); 
                PlayerPrefs.Save(); 
                // Listeners learn of each toggle change at once, and Init also sends the stored
                // value at startup.
                Signals.Get<DiagnosesModeChangedSignal>().Dispatch(val);
            });
            // Prof mode counts as on whenever the PROF_MODE key exists, whatever its value.
            CurrentView.profModeTgl.isOn = PlayerPrefs.HasKey("PROF_MODE");
            CurrentView.profModeTgl.onValueChanged.AddListener(SetProfMode);
            
            CurrentView.versionTxt.text = Application.version;

            CurrentView.dbUpdateButton.onClick.AddListener(() => UpdateDataAsync().Forget());
            CurrentView.developerModeTgl.onValueChanged.AddListener(ShowDevPasswordForm);
            // Fires on every auth change; OnAuthDataChanged returns early when the change carries
            // no auth data.
            _playfab.AuthDataChanged += opt => OnAuthDataChanged(opt).Forget();
            CurrentView.btnClearCache.onClick.AddListener(() => Signals.Get<ClearCacheSignal>().Dispatch());
            
            Debug.Log("[IdProvider] Start initialize");
            
            var deviceId = GetComponent<ISettingsComponentInstaller>().GetDeviceIdToDisplay();
           
            Debug.Log("[IdProvider] Getting ID after validate platform: " + deviceId);

            var uniqueIdWithDeviceType = deviceId;
            // The ID must have at least ten characters, or the [^10..] range throws. Only the last
            // ten are shown, so "ABCDEFGHIJKL" appears as "... CDEFGHIJKL". Both copy buttons
            // below put the full ID on the clipboard.
            CurrentView.deviceIdTxt.text = $"... {uniqueIdWithDeviceType[^10..]}";
            CurrentView.btnVersion.onClick.AddListener(() =>
            {
                GUIUtility.systemCopyBuffer = uniqueIdWithDeviceType;
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(TextId.AlertCopiedToClipboard)));
            });

            CurrentView.btnCopyDeviceId.onClick.AddListener(() =>
            {
                GUIUtility.systemCopyBuffer = uniqueIdWithDeviceType;
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(TextId.AlertCopiedToClipboard)));
            });

            // Each signal listener added here is removed again in OnDestroy.
            Signals.Get(out _developerModeEnabledSignal);
            _developerModeEnabledSignal.AddListener(SwitchDevelopersModeToOn);
            
            Signals.Get(out _connectionSignal);
            _connectionSignal.AddListener(OnConnection);
            
            Signals.Get(out _clearCacheSignal);
            _clearCacheSignal.AddListener(OnClearCacheSignal);
            
            Signals.Get(out _applicationInitializedSignal);
            // Init runs on this signal rather than in Awake, and it uses _components, which is
            // assigned only at the end of Awake.
            _applicationInitializedSignal.AddListener(Init);
            
            Signals.Get(out _refillLanguageDropdownSignal);
            _refillLanguageDropdownSignal.AddListener(FillUpLanguagesOptions);
            
            Signals.Get(out _restartAppBecauseOfLanguageSignal);
            _restartAppBecauseOfLanguageSignal.AddListener(AvailableLanguageDoesNotContainCurrentLanguage);

            _components = GetComponent<ISettingsComponentInstaller>();
        }

        /// <summary>
        /// Shown when the current language is no longer offered. Its single button restarts the app
        /// the way a confirmed language change does, but does not set a language first.
        /// </summary>
        private void AvailableLanguageDoesNotContainCurrentLanguage()
        {
            Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(
                new WarningTextConfig(TextData.Get(TextId.AvailableLanguageDoesNotContainCurrentLanguage)),
                new WarningButtonConfig(action: () =>
                {
                    string[] scenesToReset = { "ProjectContext" };
                    var rootGameObjects = gameObject.scene.GetRootGameObjects();

                    foreach (var nameOfObjectToReset in scenesToReset)
                    {
                        // The first root object whose name contains the entry is taken. Moving it
                        // into the active scene lets the single-mode LoadScene below unload it
                        // together with that scene, so it does not survive the reload.
                        var objectToReset = rootGameObjects.FirstOrDefault(x => x.name.Contains(nameOfObjectToReset));

                        if (objectToReset != null)
                        {
                            SceneManager.MoveGameObjectToScene(objectToReset, SceneManager.GetActiveScene());
                        }
                        else
                        {
                            Debug.LogError($"Unable to reset {nameOfObjectToReset}");
                        }
                    }
                    
                    SceneManager.LoadScene(0);
                    Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(true);
                })
            ));
        }

        private async UniTaskVoid OnAuthDataChanged(Opt<PlayfabAuthData> opt)
        {
            // Auth changes that carry no auth data are ignored.
            if (!opt.IsSome(out _)) return;

            (await _playfab.GetUserData("DEVELOPER_MODE")).Match(valueOpt =>
            {
                // A missing user-data entry leaves the mode as it is; request errors go to
                // Debug.LogError.
                if (!valueOpt.IsSome(out var value)) return;

                if (_isDevModeDefined)
                {
                    CurrentView.developerModeTgl.SetIsOnWithoutNotify(_isDevModeOn);
                    return;
                }

                // The first time this runs with no DevModeReset pref, the stored value is
                // overridden to "False" and the pref is set, so this forced reset happens once per
                // PlayerPrefs store. After that, an empty stored value also counts as off.
                if (string.IsNullOrEmpty(PlayerPrefs.GetString("DevModeReset","")))
                {
                    value = "False";
                    PlayerPrefs.SetString("DevModeReset","+");
                    PlayerPrefs.Save();
                }
                else if (string.IsNullOrEmpty(value))
                {
                    value = "False";
                }

                // bool.Parse accepts "True" or "False" in any letter case; any other stored text
                // throws a FormatException here.
                _isDevModeOn = bool.Parse(value);
                _isDevModeDefined = true;
                // This call also writes the value back to SessionData and PlayFab.
                SwitchDevelopersMode(_isDevModeOn);
                    
            }, Debug.LogError);
        }

        private async UniTaskVoid UpdateDataAsync()
        {
            // Reached from the update button and from F5. Nothing happens while the case
            // prefetcher reports a blocking download or while the last active selector controller
            // is running.
            if (await _casePrefetcher.DownloadBlocking()) return;
            if (ISelectorController.LastActiveController is { } lastActiveController && lastActiveController.IsRunning()) return;
            // The loading screen is hidden once all steps finish. If any awaited step throws, the
            // exception is logged and the loader is still hidden.
            _loading.Show(TextData.Get(TextId.LoadingUpdatingDatabases));
            try
            {
                // The sources are refreshed one after another in this order, each awaited before
                // the next starts; title data is reset synchronously first.
                _titleData.Reinitialize();
                
                await _playfab.BootstrapAsync();
                await _bookDatabase.Reinitialize();
                await _dbRef.Reinitialize();
                await _addressables.Reinitialize();

                await _activationService.UpdateAvailableCallarixPacks();
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
            
            _loading.Hide();
            // The main menu is shown again after the update, whether or not a step threw.
            Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(true);
        }

        private void OnConnection(bool connected)
        {
            // Both buttons follow the connection state and can be pressed only while connected.
            CurrentView.dbUpdateButton.interactable = connected;
            CurrentView.btnClearCache.interactable = connected;
        }
        
        /// <summary>
        /// Fills the language, doctor voice and unit type dropdowns, and keeps the screen awake. It
        /// then registers this panel with the main menu, passing SetActivePanel as its visibility
        /// callback, and lets the add-on build its content. Last, it sends the stored diagnoses
        /// state so listeners start in sync.
        /// </summary>
        private void Init()
        {
            Signals.Get<SetSafeAreaSignal>().Dispatch();

            FillUpLanguagesOptions();
            FillUpDoctorGender();
            FillUpUnitTypes();
            //NOTE: Disable Idle timer
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            Signals.Get<MainMenuAddModuleSignal>().Dispatch(new MainMenuAddModuleSignal.Config(MainMenuModuleId.Settings, mainMenuIcon,
                SetActivePanel, CurrentView.root.transform));

            _components.Init(CurrentView.contentRoot);
            Signals.Get<DiagnosesModeChangedSignal>().Dispatch(PlayerPrefs.GetInt(IsDiagnosesDisabledPlayerPrefsKey, 0) == 1);
        }

        private void FillUpUnitTypes()
        {
            var controller = CurrentView.unitTypesDropdown;
            // Listeners are cleared first, so setting value below does not call ChangeUnitType.
            // The options follow the order of UnitTypes, which ChangeUnitType relies on when it
            // maps an index back to a unit type.
            controller.onValueChanged.RemoveAllListeners();
            
            var unitTypes = _dbRef.SourceLoader.UnitTypes;
            controller.options = unitTypes.Select(unitType => new TMP_Dropdown.OptionData(unitType.Name))
                .ToList();
            controller.value = unitTypes.IndexOf(_dbRef.CurrentUnitType);
            controller.onValueChanged.AddListener(ChangeUnitType);
        }
        
        /// <summary>
        /// The visibility callback given to the main menu in Init; the add-on components follow the
        /// same state.
        /// </summary>
        private void SetActivePanel(bool val)
        {
            CurrentView.root.SetActive(val);
            _components.SetActivePanel(val);
        }

        /// <summary>
        /// The dropdown is put back to the language in use, with its listener detached so this does
        /// not re-enter ChangeLanguage. The new choice takes effect only if the user confirms: that
        /// sets the language and reloads scene 0. Cancelling shows the main menu and the cursor
        /// again.
        /// </summary>
        private void ChangeLanguage(int index)
        {
            Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(false);
            
            CurrentView.langDropdown.onValueChanged.RemoveAllListeners();
            CurrentView.langDropdown.value = _currentLanguageIndex;
            CurrentView.langDropdown.onValueChanged.AddListener(ChangeLanguage);

            Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(
                new WarningTextConfig(TextData.Get(TextId.AlertResetConfirm)),
                new WarningButtonConfig(action: () =>
                {
                    // The index comes from the dropdown, whose options were built in
                    // AvailableLanguages order, so it points at the picked language.
                    _language.Set(_language.AvailableLanguages[index].LanguageCode);
                    
                    string[] scenesToReset = { "ProjectContext" };
                    var rootGameObjects = gameObject.scene.GetRootGameObjects();

                    foreach (var nameOfObjectToReset in scenesToReset)
                    {
                        var objectToReset = rootGameObjects.FirstOrDefault(x => x.name.Contains(nameOfObjectToReset));

                        if (objectToReset != null)
                        {
                            SceneManager.MoveGameObjectToScene(objectToReset, SceneManager.GetActiveScene());
                        }
                        else
                        {
                            Debug.LogError($"Unable to reset {nameOfObjectToReset}");
                        }
                    }
                    
                    SceneManager.LoadScene(0);
                    Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(true);
                }),
                new WarningButtonConfig(action: () =>
                {
                    Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(true);
                    Signals.Get<ToggleCursorSignal>().Dispatch(true);
                })
            ));
        }

        private void ChangeDoctorGender(int index)
        {
            // The dropdown index is cast straight to CharacterGender. The option order in
            // FillUpDoctorGender, male at 0 and female at 1, must therefore match the enum's
            // values.
            Speaker.SavedDoctorGender = (CharacterGender)index;
            _speaker.SetCharacterTypeGender(CharacterType.Doctor, Speaker.SavedDoctorGender);
        }
        
        private void ChangeUnitType(int index)
        {
            _dbRef.CurrentUnitType = _dbRef.SourceLoader.UnitTypes[index];
            Signals.Get<UnitTypeChangedSignal>().Dispatch();
        }

        /// <summary>
        /// Also rerun on RefillLanguageDropdownSignal. The options are rebuilt in
        /// AvailableLanguages order, and titles of RTL languages get the " &lt;noparse rtl&gt;"
        /// suffix.
        /// </summary>
        private void FillUpLanguagesOptions()
        {
            var controller = CurrentView.langDropdown;
            controller.options = new List<TMP_Dropdown.OptionData>();
            foreach (var language in _language.AvailableLanguages)
            {
                var text = language.Title + (language.Rtl ? " <noparse rtl>" : "");
                controller.options.Add(new TMP_Dropdown.OptionData(text));
            }

            controller.onValueChanged.RemoveAllListeners();
            // Array.IndexOf returns -1 when the current language is not in the list.
            controller.value = System.Array.IndexOf(_language.AvailableLanguages, _language.CurrentLanguage);
            _currentLanguageIndex = controller.value;
            controller.onValueChanged.AddListener(ChangeLanguage);

            // ElementAtOrDefault returns null for an index outside the options, so the caption is
            // set only for a valid selection.
            var value = controller.options.ElementAtOrDefault(controller.value);
            if (value != null)
            {
                controller.captionText.text = value.text;
            }
        }

        private void FillUpDoctorGender()
        {
            // The saved gender is applied to the speaker before the dropdown is built, so the
            // voice matches even if the dropdown is never touched.
            _speaker.SetCharacterTypeGender(CharacterType.Doctor, Speaker.SavedDoctorGender);
            
            var controller = CurrentView.doctorVoiceDropdown;
            controller.options = new List<TMP_Dropdown.OptionData>
            {
                new(TextData.Get(TextId.SettingsDoctorVoiceMale)),
                new(TextData.Get(TextId.SettingsDoctorVoiceFemale)),
            };

            // Detached first, so setting value does not call ChangeDoctorGender.
            controller.onValueChanged.RemoveAllListeners();
            controller.value = (int) Speaker.SavedDoctorGender;
            controller.onValueChanged.AddListener(ChangeDoctorGender);
        }

        private void Update()
        {
            // F5 acts like pressing the update button, except while the DR3DiagnosesActive session
            // flag is set.
            if (!Input.GetKeyDown(KeyCode.F5)) return;
            if (SessionData.Get(SessionData.Key.DR3DiagnosesActive, false)) return;
            CurrentView.dbUpdateButton.onClick?.Invoke();
        }
        
        private void OnClearCacheSignal()
        {
            ClearCache().Forget();
        }

        private async UniTask ClearCache()
        {
            // Skipped while the case prefetcher reports a blocking download; otherwise local data
            // is cleared and scene 1 is loaded.
            if (await _casePrefetcher.DownloadBlocking()) return;

            Debug.Log("Clear Cache");
            _loading.Show(TextData.Get(TextId.LoadingClearCache));

            try
            {
                // A folder is deleted only if it exists, then recreated empty.
                if (Directory.Exists(DirectoryPath.LocalAudioRoot))
                    Directory.Delete(DirectoryPath.LocalAudioRoot, true);
                Directory.CreateDirectory(DirectoryPath.LocalAudioRoot);
                if (Directory.Exists(DirectoryPath.Points))
                    Directory.Delete(DirectoryPath.Points, true);
                Directory.CreateDirectory(DirectoryPath.Points);
                
                // Listeners hear of the reset before unused assets are unloaded and the
                // Addressables caches are cleared.
                Signals.Get<CacheResetRequestSignal>().Dispatch();
                
                await Resources.UnloadUnusedAssets();

                // The dependency-cache clear is started but not awaited; the resource locators are
                // cleared straight after.
                Addressables.ClearDependencyCacheAsync(Addressables.ResourceLocators);
                Addressables.ClearResourceLocators();
                
                string[] scenesToReset = { "ProjectContext" };
                var rootGameObjects = gameObject.scene.GetRootGameObjects();

                foreach (var nameOfObjectToReset in scenesToReset)
                {
                    var objectToReset = rootGameObjects.FirstOrDefault(x => x.name.Contains(nameOfObjectToReset));
                    
                    if (objectToReset != null)
                    {
                        // Here the ProjectContext root is destroyed after a 0.05 s delay rather
                        // than moved into the active scene.
                        Destroy(objectToReset, 0.05f);
                    }
                }

                SceneManager.LoadScene(1);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            };
        }

        /// <summary>
        /// Prof mode is stored as the presence of the PROF_MODE key, so turning it off just deletes
        /// the key.
        /// </summary>
        private static void SetProfMode(bool val)
        {
            if (val)
            {
                PlayerPrefs.SetString("PROF_MODE", "on");
                PlayerPrefs.Save();
            }
            else
            {
                PlayerPrefs.DeleteKey("PROF_MODE");
            }
        }
        
        /// <summary>
        /// Every user change of the toggle first forces developer mode off. Switching it on only
        /// dispatches the prompt signal; the mode turns on later, when DeveloperModeEnabledSignal
        /// calls SwitchDevelopersModeToOn.
        /// </summary>
        private void ShowDevPasswordForm(bool isSwitchingToDevMode)
        {
            SwitchDevelopersMode(false);

            if (isSwitchingToDevMode)
                Signals.Get<ToggleDeveloperModePromptSignal>().Dispatch();
        }

        private void SwitchDevelopersMode(bool isOn)
        {
            // Listeners are removed around the isOn assignment, so setting the toggle does not
            // call ShowDevPasswordForm again.
            CurrentView.developerModeTgl.onValueChanged.RemoveAllListeners();
            CurrentView.developerModeTgl.isOn = isOn;
            CurrentView.developerModeTgl.onValueChanged.AddListener(ShowDevPasswordForm);
            SaveDevModeState(isOn);
            Signals.Get<DevModeChangedSignal>().Dispatch(isOn);
        }
        
        private void SwitchDevelopersModeToOn() => SwitchDevelopersMode(true);

        private void SaveDevModeState(bool val)
        {
            // The state goes to SessionData for this run and, fire-and-forget, to PlayFab user
            // data, which OnAuthDataChanged reads on later auth changes.
            SessionData.Set(SessionData.Key.DeveloperModeOn, val);
            _playfab.SetUserData("DEVELOPER_MODE", val.ToString()).Forget();
        }

        private void OnDestroy()
        {
            // The null-conditional calls skip any signal field that Awake did not reach.
            _applicationInitializedSignal?.RemoveListener(Init);
            _developerModeEnabledSignal?.RemoveListener(SwitchDevelopersModeToOn);
            _connectionSignal?.RemoveListener(OnConnection);
            _clearCacheSignal?.RemoveListener(OnClearCacheSignal);
            _refillLanguageDropdownSignal?.RemoveListener(FillUpLanguagesOptions);
            _restartAppBecauseOfLanguageSignal?.RemoveListener(AvailableLanguageDoesNotContainCurrentLanguage);
        }
    }
}
