/*
 * Builds the list of scenarios the user may see, shows a popup for the chosen one and launches it
 * through one of the registered scenario controllers. OnApplicationInit registers the module with
 * the main menu and subscribes to the external-popup and deep-link signals, which OnDestroy later
 * unsubscribes. A launch runs OpenPopup (or a deep link) to set SelectedScenario, then
 * SendPrepareAndLaunchSignal, PrepareAndLaunchCase (version gate and optional mannequin
 * connection) and Launch. Launch picks the first registered controller that supports the scenario
 * type and stores it in CurrentScenarioController, which IsLoading, IsRunning, TimedOut and
 * Interrupt then read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Selector;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using Zenject;

namespace Core.ScenarioSelector
{
    using Signals = Supyrb.Signals;

    public class ScenarioSelectorController :
        CaseSelectorController<ScenarioPreview.Factory, ScenarioPreview>
        , IScenarioSelectorController
        , IScenarioControllerAggregator
    {

        CaseEnvironmentFilter IScenarioSelectorController.EnvironmentFilter => EnvironmentFilter;

        [SerializeField] private Sprite mainMenuIcon;

        /// <summary>
        /// Stays null until Launch finds a controller for the selected scenario type; a failed
        /// lookup sets it back to null.
        /// </summary>
        public ScenarioControllerBase CurrentScenarioController { get; set; } = null;

        /// <summary>
        /// Set by OpenPopup, the deep-link launch path or SetSelectedScenario; the launch methods
        /// dereference it without a null check, so it must be set before any launch.
        /// </summary>
        public ScenarioSelectorData SelectedScenario { get; set; } = null;

        /// <summary>
        /// Injected instance used here only to look up patients in OpenPopup; the scenario list
        /// itself is read through DbRef.ScenarioSelectorDataList.
        /// </summary>
        [Inject] private DbRef _dbRef;

        /// <summary>
        /// The signal instances are kept so OnDestroy can remove exactly the listeners added in
        /// OnApplicationInit.
        /// </summary>
        private OpenScenarioSelectorPopupExternalSignal _openScenarioSelectorPopupExternalSignal;
        private DeepLinkContentSignal _deepLinkContentSignal;

        /// <summary>
        /// Order matters: Launch takes the first controller whose supported types match, and
        /// GetAvailableCases hides scenarios whose type no controller here supports.
        /// </summary>
        private readonly List<ScenarioControllerBase> _scenarioControllers = new();

        public void AddScenarioController(ScenarioControllerBase controller)
        {
            // Appended without a duplicate check; registering nothing leaves every scenario
            // filtered out of the list.
            _scenarioControllers.Add(controller);
        }

        protected override void InitializeView(CaseSelectorView<ScenarioPreview.Factory, ScenarioPreview> caseSelectorView)
        {
            base.InitializeView(caseSelectorView);
            var scenarioSelectorView = caseSelectorView as ScenarioSelectorView;
            // Both listeners below need the subclass fields, so any other view type is rejected
            // outright.
            if (scenarioSelectorView == null)
                throw new Exception("ScenarioSelectorController can only be used with ScenarioSelectorView");

            scenarioSelectorView.clearButton.onClick.AddListener(() =>
            {
                scenarioSelectorView.searchField.text = string.Empty;
            });
            scenarioSelectorView.searchField.onSelect.AddListener(_ =>
            {
                // Focusing the search field asks for an on-screen keyboard anchored at the bottom,
                // tied to the field's game object.
                Signals.Get<KeyboardOpenSignal>().Dispatch(scenarioSelectorView.searchField.gameObject,
                    KeyboardAnchorType.Bottom);
            });
        }

        /// <summary>
        /// Restores the launch buttons to their normal state, undoing the hiding and rebinding done
        /// by OpenPopupExternal. At least three launch buttons are required: index 0 launches Info,
        /// 1 Exam and 2 Self.
        /// </summary>
        protected override void ResetSpecialPopUpButtons()
        {
            var scenarioSelectorView = view as ScenarioSelectorView;
            if (scenarioSelectorView == null)
                throw new Exception("ScenarioSelectorController can only be used with ScenarioSelectorView");

            foreach (var button in scenarioSelectorView.launchButton)
            {
                button.interactable = true;
                button.gameObject.SetActive(true);
                // Clearing first drops listeners left by OpenPopupExternal or an earlier reset, so
                // one click cannot start two launches; the reset listener is added before the
                // launch listener and therefore runs first.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => { ResetPopUpButtons(); });
            }

            scenarioSelectorView.launchButton[0].onClick.AddListener(() => SendPrepareAndLaunchSignal(CaseMode.Info));
            scenarioSelectorView.launchButton[1].onClick.AddListener(() => SendPrepareAndLaunchSignal(CaseMode.Exam));
            scenarioSelectorView.launchButton[2].onClick.AddListener(() => SendPrepareAndLaunchSignal(CaseMode.Self));
        }

        protected override void OnApplicationInit()
        {
            // The menu gets the icon, SetActivePanel as its activation callback and the selector
            // root to host.
            Signals.Get<MainMenuAddModuleSignal>().Dispatch(new MainMenuAddModuleSignal.Config(
                MainMenuModuleId.ScenarioSelector,
                mainMenuIcon,
                SetActivePanel,
                view.selectorRoot.transform));
            EnvironmentFilter.Initialized = true;

            Signals.Get<OpenScenarioSelectorPopupExternalSignal>(out _openScenarioSelectorPopupExternalSignal);
            _openScenarioSelectorPopupExternalSignal.AddListener(OpenPopupExternal);

            Signals.Get<DeepLinkContentSignal>(out _deepLinkContentSignal);
            _deepLinkContentSignal.AddListener(DeepLinkContentHandler);
        }

        /// <summary>
        /// Handles only the case show and launch deep links; any other config is ignored. The
        /// lookup relies on the available flag that GetAvailableCases writes onto each case.
        /// </summary>
        private void DeepLinkContentHandler(IDeepLinkConfig config)
        {
            if (config is not (DeepLinkCaseLaunchConfig or DeepLinkCaseShowConfig)) return;

            var caseData = AllCases.FirstOrDefault(c => c.id == config.Id);
            // The pattern covers both a missing id and a case marked unavailable; either shows a
            // warning for 24 seconds.
            if (caseData is not { available: true })
            {

                Signals.Get<ShowWarningSignal>()
                    .Dispatch(new Warning1Config(TextData.Get(TextId.WARNING_DEEP_LINK_CASE_NOT_FOUND), durationOfWarningInSec: 24f));
                return;
            }

            switch (config)
            {
                // Switches the main menu to this module before opening the popup so the popup has
                // its panel behind it.
                case DeepLinkCaseShowConfig:
                    Signals.Get<MainMenuShowModuleSignal>().Dispatch(MainMenuModuleId.ScenarioSelector);
                    OpenPopup(caseData);
                    break;
                case DeepLinkCaseLaunchConfig launchConfig:
                    // Learning maps to Info, Exam to Exam, Selfcheck to Self; any other mode
                    // throws ArgumentOutOfRangeException.
                    var caseMode = launchConfig.Mode switch
                    {
                        DeepLinkCaseLaunchConfig.CaseMode.Learning => CaseMode.Info,
                        DeepLinkCaseLaunchConfig.CaseMode.Exam => CaseMode.Exam,
                        DeepLinkCaseLaunchConfig.CaseMode.Selfcheck => CaseMode.Self,
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    // The launch path skips OpenPopup, so the selection must be set here before
                    // PrepareAndLaunchCase reads it.
                    SelectedScenario = caseData as ScenarioSelectorData;
                    PrepareAndLaunchCase(caseMode);
                    break;
            }
        }
        
        /// <summary>
        /// Opens the popup for a case requested from elsewhere, searching the full scenario data
        /// rather than the filtered list, so availability is not checked. It then leaves only two
        /// launch buttons visible: Info at index 0 and the one at config.Mode. For example, Mode 2
        /// shows buttons 0 and 2, and button 2 launches Self.
        /// </summary>
        private void OpenPopupExternal(OpenScenarioSelectorPopupExternalSignal.Config config)
        {
            var caseData = DbRef.ScenarioSelectorDataList.FirstOrDefault(c => c.id == config.CaseId);

            if (caseData == null)
            {
                // An unknown id throws instead of warning, unlike the deep-link path.
                throw new Exception($"Failed to external open scenario popup, case with id {config.CaseId} not found or not available");
            }

            OpenPopup(caseData);

            var scenarioSelectorView = view as ScenarioSelectorView;
            if (scenarioSelectorView == null)
                throw new Exception("ScenarioSelectorController can only be used with ScenarioSelectorView");

            foreach (var button in scenarioSelectorView.launchButton)
            {
                button.gameObject.SetActive(false);
                button.onClick.RemoveAllListeners();
            }

            scenarioSelectorView.launchButton[0].gameObject.SetActive(true);
            // These buttons call PrepareAndLaunchCase directly, bypassing the multiplayer dispatch
            // in SendPrepareAndLaunchSignal.
            scenarioSelectorView.launchButton[0].onClick.AddListener(() => PrepareAndLaunchCase(CaseMode.Info));
            scenarioSelectorView.launchButton[0].onClick.AddListener(() =>
                ResetPopUpButtons((config.Mode, config.Score)));

            scenarioSelectorView.launchButton[config.Mode].gameObject.SetActive(true);
            // Only Mode 1 maps to Exam; every other value maps to Self.
            var caseMode = config.Mode == 1 ? CaseMode.Exam : CaseMode.Self;
            scenarioSelectorView.launchButton[config.Mode].onClick.AddListener(() => PrepareAndLaunchCase(caseMode));
            scenarioSelectorView.launchButton[config.Mode].onClick.AddListener(() =>
                ResetPopUpButtons((config.Mode, config.Score)));
            // Only the mode button takes its interactable state from the config; Info stays as
            // reset.
            scenarioSelectorView.launchButton[config.Mode].interactable = config.Interactable;

            // The close button is rebound so that it runs the caller's OnClose, resets the popup
            // and makes every launch button hidden above visible and clickable again.
            scenarioSelectorView.closePopUpButton.onClick.RemoveAllListeners();
            scenarioSelectorView.closePopUpButton.onClick.AddListener(() =>
            {
                config.OnClose?.Invoke();
                ResetPopUpButtons();

                foreach (var button in scenarioSelectorView.launchButton)
                {
                    button.gameObject.SetActive(true);
                    button.interactable = true;
                }
            });
        }

        protected override MainMenuModuleId GetControllerModuleName()
        {
            return MainMenuModuleId.ScenarioSelector;
        }

        /// <summary>
        /// Filters the scenario data in stages and returns available cases only. Any exception is
        /// logged, and whatever displayedCases holds at that point is returned.
        /// </summary>
        protected override List<Case> GetAvailableCases()
        {
            var displayedCases = new List<Case>();
            try
            {
                if (!DbRef.ScenarioSelectorDataList.Any())
                {
                    return displayedCases;
                }

                // Set of scenario ids granted by the available packs; packs with null id lists are
                // skipped, and duplicate ids collapse.
                var availableScenarios = new HashSet<string>(EnvironmentFilter.AvailableCallarixPacks
                        .Where(pack => pack.ScenariosIds != null)
                        .SelectMany(pack => pack.ScenariosIds));

                // Unnamed scenarios are dropped. The Select writes the available flag onto the
                // shared data objects themselves, and ToList forces that to happen now.
                var allScenarios = DbRef.ScenarioSelectorDataList.Where(x => !String.IsNullOrEmpty(x.name)).Select(x =>
                {
                    x.available = availableScenarios.Contains(x.id);

                    // A scenario that must use a mannequin but is not in the allowed mannequin
                    // list is marked unavailable even if a pack grants it.
                    var isNotAllowedMannequin = x.IsMustUseMannequin &&
                                                !EnvironmentFilter.AllowedMannequinCases.Contains(x.id);
                    if (x.available && isNotAllowedMannequin)
                    {
                        x.available = false;
                    }
                    
                    return x as Case;
                }).ToList();
                
                // Available cases come first, then unavailable ones, each sorted by complaint when
                // diagnoses are hidden and by name otherwise.
                displayedCases.AddRange(allScenarios.Where(x => x.available).OrderBy(x => EnvironmentFilter.DiagnosesDisabled ? (x as ScenarioSelectorData).Complaint : x.name));
                displayedCases.AddRange(allScenarios.Where(x => !x.available).OrderBy(x => EnvironmentFilter.DiagnosesDisabled ? (x as ScenarioSelectorData).Complaint : x.name));

                // Outside dev mode only status "1" and "2" are kept; a status "2" case is then
                // also removed unless a pack grants its id.
                if (!EnvironmentFilter.IsDevMode)
                {
                    displayedCases = displayedCases.Where(x => x.status == "1" || x.status == "2").ToList();
                    var hiddenCases = displayedCases.Where(x => x.status == "2").ToList();
                    displayedCases.RemoveAll(x => !availableScenarios.Contains(x.id) && hiddenCases.Any(c => c.id == x.id));
                }

                // Keeps only scenarios whose type, compared as a string, is supported by at least
                // one registered controller.
                var supportedCaseModes = 
                    _scenarioControllers.SelectMany(sc => sc.GetSupportedScenarioTypes()).ToList();
                displayedCases = displayedCases.Where(x => supportedCaseModes.Contains(((ScenarioSelectorData)x).ScenarioType.ToString())).ToList();
                
                if (XRSettings.enabled)
                {
                    // In XR, cases with no skill list or with skill id "9" are removed.
                    displayedCases = displayedCases.Where(x => x.skillsIds != null && !x.skillsIds.Contains("9")).ToList();
                }

                // Final availability filter, so unavailable cases never reach the caller even
                // though they were ordered above.
                displayedCases = displayedCases.Where(c => c.available).ToList();
                
                
                if (EnvironmentFilter.IsOffline)
                {
                    // Offline with no cache list yields nothing; otherwise only cached scenario
                    // ids remain.
                    if (EnvironmentFilter.CachedScenarioIds == null)
                    {
                        return new List<Case>();
                    }

                    displayedCases = displayedCases.Where(a => EnvironmentFilter.CachedScenarioIds.Contains(a.id))
                        .ToList();
                }

                return displayedCases;
            }
            catch (Exception e)
            {
                Debug.LogError("[ScenarioSelector] Can't get available cases => " + e);
                return displayedCases;
            }
        }

        public override bool IsLoading()
        {
            // Reports not loading when no controller has been chosen yet.
            return CurrentScenarioController?.IsLoading ?? false;
        }

        /// <summary>
        /// Stores the selection, fills the popup text and patient info, sets the mannequin toggle
        /// state, then registers and shows the scenario popup.
        /// </summary>
        public override void OpenPopup(Case @case)
        {
            SelectedScenario = @case as ScenarioSelectorData;
            SetPreview("PVDS" + SelectedScenario.id, 0);

            // When diagnoses are hidden the title is blank and the complaint replaces the
            // description; otherwise the mere presence of the PROF_MODE key selects the
            // description without sources.
            var name = EnvironmentFilter.DiagnosesDisabled ? string.Empty : SelectedScenario.name;
            var description = EnvironmentFilter.DiagnosesDisabled
                ? SelectedScenario.Complaint
                : PlayerPrefs.HasKey("PROF_MODE")
                    ? SelectedScenario.DescriptionWithoutSources
                    : @case.description;

            var patientInfo = string.Empty;
            // Patient info stays empty unless the scenario has a patient id and that patient
            // exists in the database.
            if (SelectedScenario.PatientId.IsSome(out var patientId))
            {
                var patient = _dbRef.Patients.FirstOrDefault(p => p.Id == patientId);
                if (patient != null)
                {
                    patientInfo = patient.GetInfo();
                }
            }
            
            view.SetPopUpInfo(name, description, patientInfo);

            // Only cases in the allowed mannequin list get a visible toggle: must-use shows
            // EnabledWarning, can-use shows EnabledToggle, anything else shows Disabled.
            var statusIsVisible = EnvironmentFilter.AllowedMannequinCases.Contains(@case.id)
                ? (SelectedScenario.IsMustUseMannequin ? MannequinToggleStatus.EnabledWarning : SelectedScenario.IsCanUseMannequin ? MannequinToggleStatus.EnabledToggle : MannequinToggleStatus.Disabled)
                : MannequinToggleStatus.Disabled;
            
            (view as ScenarioSelectorView).SetUseMannequinToggleVisibleStatus(statusIsVisible);
            
            // The popup is registered with the menu each time before it is shown.
            Signals.Get<MainMenuAddPopupSignal>().Dispatch(new MainMenuAddPopupSignal.Config(
                MainMenuPopupId.ScenarioPopup,
                view.SetActivePopUp,
                view.popUpRoot.transform));
            Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.ScenarioPopup);
        }

        /// <summary>
        /// Compares the app version against the scenario's minimal version with System.Version. For
        /// example, app "1.4.0" against minimum "1.5" compares minor 4 &lt; 5, so it warns and
        /// returns false. An empty or incorrect minimum, or a parse exception, lets the launch
        /// continue.
        /// </summary>
        private bool IsVersionSupported()
        {
            Debug.Log($"[ScenarioSelectorController][VersionComparison] App -> Version: {Application.version}");
            Debug.Log(
                $"[ScenarioSelectorController][VersionComparison] Case -> ID: {SelectedScenario.id} | Version: {SelectedScenario.minimalVersion}");

            if (SelectedScenario.minimalVersion.IsCorrect())
            {
                try
                {
                    var currentVersion = new Version(Application.version);
                    var minimalVersion = new Version(SelectedScenario.minimalVersion);
                    if (currentVersion.CompareTo(minimalVersion) < 0)
                    {
                        Debug.Log("[ScenarioSelectorController][VersionComparison] Case minimal version doesn't match current App version. Cancel launcher...");
                        
                        // XR gets a single warning; other platforms get a two-choice warning whose
                        // accept action dispatches AppUpdateSignal.
                        if (XRSettings.enabled)
                        {
                            Signals.Get<ShowWarningSignal>()
                                .Dispatch(new Warning1Config(TextData.Get(TextId.WARNING_OUTDATED_VERSION)));
                        }
                        else
                        {
                            Signals.Get<ShowWarningSignal>()
                                .Dispatch(new Warning2Config(TextData.Get(TextId.WARNING_OUTDATED_VERSION_NOT_VR),
                                    () =>
                                    {
                                        Debug.Log("[VersionComparison] User response -> Select update");
                                        Signals.Get<AppUpdateSignal>().Dispatch();
                                    }, () =>
                                    {
                                        Debug.Log("[VersionComparison] User response -> Refusal update");
                                    }));    
                        }
                        
                        // After a refusal the menu returns to Evaluation when session evaluation
                        // data is present, and to the scenario selector otherwise.
                        var selectorModuleName = SessionData.Get<Opt<(int, double)>>(SessionData.Key.Evaluation).IsNone()
                            ? MainMenuModuleId.ScenarioSelector
                            : MainMenuModuleId.Evaluation;
                        Signals.Get<MainMenuShowModuleSignal>().Dispatch(selectorModuleName);

                        return false;
                    }

                    Debug.Log(
                        $"[ScenarioSelectorController][VersionComparison] Version is OK! Launch for ID: {SelectedScenario.id}. Continue launcher...");
                }
                catch (Exception e)
                {
                    Debug.LogError($"Can't parse Version! Check next logs...: {e}");
                }
            }
            else
            {
                Debug.Log(
                    "[ScenarioSelectorController][VersionComparison] Case minimal version is empty. Continue launcher...");
            }

            return true;
        }

        private void SendPrepareAndLaunchSignal(CaseMode mode)
        {
            // In multiplayer the choice is only broadcast as the mode name and scenario id;
            // nothing launches locally here.
            if (EnvironmentFilter.IsMultiplayerMode)
            {
                Signals.Get<ScenarioSelectedSignal>().Dispatch(new ScenarioSelectedSignal.Config(mode.ToString(), SelectedScenario.id));
                return;
            }

            PrepareAndLaunchCase(mode, null);
        }

        /// <summary>
        /// Gates on version, then decides mannequin use: must-use forces it, and can-use requires
        /// the toggle to be on. With a mannequin, types 1 and 7 initialize BleController and type 5
        /// connects LivePalpController, launching from their callbacks. Any other type falls
        /// through the switch without calling Launch.
        /// </summary>
        public void PrepareAndLaunchCase(CaseMode mode, ArrayList args = null)
        {
            if (!IsVersionSupported())
                return;

            var useMannequinToggle = (view as ScenarioSelectorView).useMannequinToggle;
            // The Unity bool conversion makes a missing or destroyed toggle count as off.
            var isEnabled = useMannequinToggle && useMannequinToggle.isOn;

            var mustBeUsedMannequin = SelectedScenario.IsMustUseMannequin;
            var canBeUsedMannequin = SelectedScenario.IsCanUseMannequin;
            SelectedScenario.IsUserSelectedMannequin = mustBeUsedMannequin || (canBeUsedMannequin && isEnabled);
            
            if (SelectedScenario.IsUserSelectedMannequin)
            {
                switch (SelectedScenario.ScenarioType)
                {
                    case 1:
                        BleController.Initialize(() =>
                        {
                            Launch(mode, args).Forget();
                        });
                        break;
                    
                    case 5:
                        LivePalpController.Connect(() =>
                        {
                            Launch(mode, args).Forget();
                        });
                        break;

                    case 7:
                        BleController.Initialize(() =>
                        {
                            Launch(mode, args).Forget();
                        });
                        break;
                }
            }
            else
            {
                Launch(mode, args).Forget();
            }
        }

        /// <summary>
        /// Interrupts the previously active selector, resolves the scenario controller, hides the
        /// main menu, shows loading and awaits the launch. A Timeout result restarts Launch with
        /// the same arguments without awaiting it. A true download result stops the launch before
        /// anything else runs.
        /// </summary>
        public async UniTask Launch(CaseMode mode, ArrayList args = null)
        {
            var downloadResult = await CasePrefetcher.DownloadBlocking();
            if (downloadResult)
                return;

            if (ISelectorController.LastActiveController != null)
                await ISelectorController.LastActiveController.Interrupt();
            
            Debug.Log($"[ScenarioSelectorController] Identified scenario type id: {SelectedScenario.ScenarioType}");

            CurrentScenarioController = _scenarioControllers.FirstOrDefault(sc =>
                sc.GetSupportedScenarioTypes().Contains(SelectedScenario.ScenarioType.ToString()));

            if (CurrentScenarioController == null)
            {
                // With no matching controller the failure is reported through PostHandleStatus and
                // the menu is left visible.
                PostHandleStatus(new FailedLoadStatus("Unknown scenario type", FailedLoadStatus.ErrorType.Other), SelectedScenario.id).Forget();
                return;
            }

            Debug.Log($"[ScenarioSelectorController] Identified controller: {CurrentScenarioController}");

            ISelectorController.LastActiveController = this;
            Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(false);

            ICaseLoadStatus status = null;
            Loading.Show(TextData.Get(TextId.Loading_Message));
            try
            {
                status = await CurrentScenarioController.Launch(SelectedScenario, mode, args);
                // The return here still runs the finally block, which skips PostHandleStatus for a
                // timeout so that the retry reports the outcome.
                if (status is FailedLoadStatus { errorType: FailedLoadStatus.ErrorType.Timeout })
                {
                    Launch(mode, args).Forget();
                    return;
                }
            }
            catch (Exception e)
            {
                // Exceptions are turned into an Other failure so the finally block reports them
                // like any failed load.
                status = new FailedLoadStatus($"{e}", FailedLoadStatus.ErrorType.Other);
            }
            finally
            {
                if (status is not FailedLoadStatus { errorType: FailedLoadStatus.ErrorType.Timeout })
                    await PostHandleStatus(status, SelectedScenario.id);

                // In multiplayer every failure is broadcast, including each timeout before its
                // retry.
                if (EnvironmentFilter.IsMultiplayerMode && status is FailedLoadStatus failedStatus)
                {
                    Signals.Get<ScenarioFailedToLoadSignal>().Dispatch(failedStatus.errorType.ToString());
                }
            }
        }

        public void SetSelectedScenario(ScenarioSelectorData scenario)
        {
            SelectedScenario = scenario;
        }

        public ScenarioSelectorData GetSelectedScenario()
        {
            return SelectedScenario;
        }

        public ScenarioControllerBase GetCurrentScenarioController()
        {
            return CurrentScenarioController;
        }

        /// <summary>
        /// Passes no argument to Finish, whereas Interrupt passes false; both do nothing unless a
        /// scenario is running.
        /// </summary>
        public async UniTask TimedOut()
        {
            if (!IsRunning())
                return;

            await CurrentScenarioController.Finish();
        }

        public override async UniTask Interrupt()
        {
            if (!IsRunning())
                return;

            await CurrentScenarioController.Finish(false);
        }

        public override bool IsRunning()
        {
            // Running requires both a chosen controller and that controller's own running state.
            return CurrentScenarioController != null && CurrentScenarioController.IsRunning();
        }

        protected override List<Case> CaseSearchingFilter(List<Case> currentCases, string query)
        {
            // Case-insensitive substring match on the complaint when diagnoses are hidden and on
            // the name otherwise; a null or empty query returns the list unchanged.
            if (!String.IsNullOrEmpty(query))
            {
                return currentCases.Where(x => EnvironmentFilter.DiagnosesDisabled
                    ? ((ScenarioSelectorData)x).Complaint.ToLower().Contains(query.ToLower())
                    : x.name.ToLower().Contains(query.ToLower())).ToList();
            }

            return currentCases;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // The null checks cover destruction before OnApplicationInit cached the signals.
            _openScenarioSelectorPopupExternalSignal?.RemoveListener(OpenPopupExternal);
            _deepLinkContentSignal?.RemoveListener(DeepLinkContentHandler);
        }
    }
}
