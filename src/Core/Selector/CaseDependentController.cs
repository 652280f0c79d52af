/*
 * Keeps a case-listing screen in step with the app's environment and reports how a case launch
 * ended. Awake builds a CaseEnvironmentFilter and subscribes to the activation service and to
 * several signals. Each handler writes the new state into that filter and then starts the
 * subclass's OnEnvironmentFilterChange without awaiting it, so the subclass rebuilds its list from
 * the filter alone. OnDestroy removes the same subscriptions. After a launch, subclasses call
 * PostHandleStatus to hide the loading screen and, on failure, return to the main menu and show a
 * warning.
 */
namespace Core.Selector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Books;
    using Common;
    using Cysharp.Threading.Tasks;
    using License;
    using Loading;
    using Prefetch;
    using SceneLoader;
    using Signals;
    using Supyrb;
    using UnityEngine;
    using Zenject;

    public abstract class CaseDependentController : MonoBehaviour
    {
        [Inject] private readonly Language _language;
        [Inject] private readonly ActivationService _activationService;

        [Inject] protected readonly ILoading Loading;
        [Inject] private readonly ISceneLoader _sceneLoader;
        [Inject] protected readonly CasePrefetcher CasePrefetcher;

        /// <summary>
        /// Created in Awake, so it is null before then; every signal handler below writes into it.
        /// </summary>
        public CaseEnvironmentFilter EnvironmentFilter { get; private set; }
        /// <summary>
        /// Only fetched here, with no listener attached, so subclasses can add their own handler
        /// for application start.
        /// </summary>
        protected ApplicationInitializedSignal ApplicationInitializedSignal;
        private DevModeChangedSignal _devModeChangedSignal;
        private ConnectionSignal _connectionSignal;
        private DiagnosesModeChangedSignal _diagnosesModeChangedSignal;
        private MultiplayerModeSignal _multiplayerModeSignal;
        private UnitTypeChangedSignal _unitTypeChangedSignal;
        private CacheValidationBeganSignal _cacheValidationBeganSignalSignal;
        private CacheValidationFinishSignal _cacheValidationFinishSignalSignal;

        protected virtual void Awake()
        {
            // Must come before the subscriptions, since every handler dereferences this filter.
            EnvironmentFilter = new CaseEnvironmentFilter(_language);

            _activationService.OnAvailableCallarixPacksUpdate += OnAvailableCallarixPacksUpdate;
            Signals.Get(out _connectionSignal);
            _connectionSignal.AddListener(OnConnection);
            Signals.Get(out _devModeChangedSignal);
            _devModeChangedSignal.AddListener(OnDevModeChange);
            Signals.Get(out ApplicationInitializedSignal);
            Signals.Get(out _diagnosesModeChangedSignal);
            _diagnosesModeChangedSignal.AddListener(OnDiagnosesModeChanged);
            Signals.Get(out _multiplayerModeSignal);
            _multiplayerModeSignal.AddListener(MultiplayerModeToggled);
            Signals.Get(out _unitTypeChangedSignal);
            _unitTypeChangedSignal.AddListener(OnUnitTypeChange);
            Signals.Get(out _cacheValidationBeganSignalSignal);
            _cacheValidationBeganSignalSignal.AddListener(OnCacheValidationBegan);
            Signals.Get(out _cacheValidationFinishSignalSignal);
            _cacheValidationFinishSignalSignal.AddListener(OnCacheValidationFinish);
        }

        /// <summary>
        /// Removes the same handlers Awake added; the null-conditional calls cover signals Awake
        /// never fetched.
        /// </summary>
        protected virtual void OnDestroy()
        {
            _activationService.OnAvailableCallarixPacksUpdate -= OnAvailableCallarixPacksUpdate;
            _connectionSignal?.RemoveListener(OnConnection);
            _devModeChangedSignal?.RemoveListener(OnDevModeChange);
            _diagnosesModeChangedSignal?.RemoveListener(OnDiagnosesModeChanged);
            _multiplayerModeSignal?.RemoveListener(MultiplayerModeToggled);
            _unitTypeChangedSignal?.RemoveListener(OnUnitTypeChange);
            _cacheValidationBeganSignalSignal?.RemoveListener(OnCacheValidationBegan);
            _cacheValidationFinishSignalSignal?.RemoveListener(OnCacheValidationFinish);
        }

        /// <summary>
        /// Drops the cached id lists while the cache is being checked, so subclasses see unknown
        /// download state until the check finishes.
        /// </summary>
        private void OnCacheValidationBegan()
        {
            EnvironmentFilter.UnsetCachedCaseIds();
            OnEnvironmentFilterChange().Forget();
        }

        private void OnCacheValidationFinish()
        {
            EnvironmentFilter.SetCachedCaseIds();
            OnEnvironmentFilterChange().Forget();
        }

        private void OnConnection(bool connected)
        {
            // The signal carries connectivity, and the filter stores its inverse.
            EnvironmentFilter.IsOffline = !connected;
            OnEnvironmentFilterChange().Forget();
        }

        private void OnDevModeChange(bool devModeEnabled)
        {
            EnvironmentFilter.IsDevMode = devModeEnabled;
            OnEnvironmentFilterChange().Forget();
        }

        /// <summary>
        /// No filter field changes here; the subclass simply rebuilds from the current state.
        /// </summary>
        private void OnUnitTypeChange()
        {
            OnEnvironmentFilterChange().Forget();
        }

        /// <summary>
        /// Started fire-and-forget from every handler, so a new call can begin while an earlier one
        /// is still pending.
        /// </summary>
        protected abstract UniTask OnEnvironmentFilterChange();

        /// <summary>
        /// The default yields a completed task holding a null list; subclasses may override it.
        /// </summary>
        protected virtual UniTask<List<string>> GetCachedScenarioIds(CancellationToken cancellationToken)
        {
            return UniTask.FromResult((List<string>) null);
        }

        protected abstract MainMenuModuleId GetControllerModuleName();

        /// <summary>
        /// Skips the rebuild when the set of pack names is unchanged.
        /// </summary>
        private void OnAvailableCallarixPacksUpdate(
            List<CallarixPack> availablePacks)
        {
            if (!PacksChanged(availablePacks))
            {
                return;
            }

            EnvironmentFilter.UpdateAvailableCallarixPacks(availablePacks);
            OnEnvironmentFilterChange().Forget();
        }

        /// <summary>
        /// Compares packs by name only, as sets, so order and repeats do not matter: [A, B, B]
        /// equals [B, A]. Changes to other pack fields under the same names are not detected.
        /// </summary>
        private bool PacksChanged(List<CallarixPack> availablePacks)
        {
            var newPacksNames =
                availablePacks
                    .Select(pack => pack.Name)
                    .OrderBy(n => n)
                    .ToHashSet();
            var previousPacksNames =
                EnvironmentFilter.AvailableCallarixPacks
                    .Select(pack => pack.Name)
                    .OrderBy(n => n)
                    .ToHashSet();

            return !newPacksNames.SetEquals(previousPacksNames);
        }

        /// <summary>
        /// The parameter already means diagnoses are disabled, so it is copied without inversion.
        /// </summary>
        private void OnDiagnosesModeChanged(bool diagnosesModeDisabled)
        {
            EnvironmentFilter.DiagnosesDisabled = diagnosesModeDisabled;
            OnEnvironmentFilterChange().Forget();
        }

        private void MultiplayerModeToggled(MultiplayerModeSignal.Config multiplayerConfig)
        {
            EnvironmentFilter.IsMultiplayerMode = multiplayerConfig.IsEnabled;
            OnEnvironmentFilterChange().Forget();
        }

        /// <summary>
        /// A non-failed status hides loading and announces the launch. Abort only hides loading.
        /// Any other failure reloads the start scene, returns to a menu module and shows a warning.
        /// Cancel is not logged; the other failures go to the error log.
        /// </summary>
        protected async UniTask PostHandleStatus(ICaseLoadStatus status, string caseId)
        {
            if (status is not FailedLoadStatus failedStatus)
            {
                Loading.Hide();
                Signals.Get<CaseControllerLaunchedSignal>().Dispatch();
                return;
            }

            if (failedStatus.errorType is FailedLoadStatus.ErrorType.Abort)
            {
                Loading.Hide();
                return;
            }

            // Loading is hidden only after the start scene is initialized, so the loading screen
            // stays up during the switch.
            await _sceneLoader.InitStartScene();
            Loading.Hide();

            // A stored course selection, written by ResetPopUpButtons in the selectors, sends the
            // user to the operation summary; without one, the menu returns to this controller's
            // own module.
            var mainMenuModuleToLoad = SessionData.Get<Opt<(int, double)>>(SessionData.Key.SelectedCourseInfo)
                    .IsNone()
                ? GetControllerModuleName()
                : MainMenuModuleId.OperationSummaryShow;
            Signals.Get<MainMenuShowModuleSignal>().Dispatch(mainMenuModuleToLoad);
            Signals.Get<ToggleCursorSignal>()
                .Dispatch(true);
            // A status with a text code shows that localized message; one without a code shows a
            // fixed fallback.
            var filePath = failedStatus.GetTextDataCodeForDisplayMessage()
                .Match(Books.TextData.Get, () => "Unknown error");

            // No warning is raised when the message equals text entry 355.
            if (filePath != Books.TextData.Get(355))
            {
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(filePath));
            }

            // Cancel ends here, without error logging.
            if (failedStatus.errorType is FailedLoadStatus.ErrorType.Cancel)
            {
                return;
            }

            Debug.LogError(failedStatus.errorType);
            Debug.LogError(failedStatus.debugMessage);
        }
    }
}
