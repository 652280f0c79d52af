/*
 * Lists the flash-card bundles that the user's packs unlock and lets the user narrow them by
 * search text and by specialization and competence dropdowns. It also launches a chosen bundle and
 * waits until it stops running. Awake wires the view's controls and the deep-link signal. Each
 * environment filter change waits until the application is initialized and the bundle reference is
 * ready, then rebuilds the bundle list, rebuilds the filters and applies them. It then adds the
 * Flashcards main-menu module if any bundle is available, or removes the module if none is.
 * `_allBundles`, `_currentBundles` and `_selectedFlashCardsBundle` are shared by the view
 * callbacks, the deep-link handler and Launch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Loading;
using Core.Preview;
using Core.Selector;
using Core.Signals;
using Core.UI;
using Cysharp.Threading.Tasks;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;
using Zenject;
using Object = UnityEngine.Object;

namespace CoreNonVr.FlashCards.Selector
{
    public partial class FlashCardsSelectorController : CaseDependentController, ISelectorController
    {
        /// <summary>
        /// Icon passed with the main-menu module when the selector is first registered.
        /// </summary>
        [SerializeField]
        private Sprite tabletIcon;

        [Inject]
        private FlashCardsRef _flashCardsRef;

        [Inject]
        private FlashCardsController _flashCardsController;

        [Inject]
        private DbRef _dbRef;

        [Inject]
        private PreviewDownloader _previewDownloader;
        
        private FlashCardsSelectorView _currentView;
        
        /// <summary>
        /// Lets a newer environment filter change cancel an earlier one that is still waiting.
        /// </summary>
        private CancellationTokenSource _initCts;

        /// <summary>
        /// Every bundle available to the user, rebuilt on each environment filter change;
        /// `_currentBundles` is the subset left after the dropdown filters.
        /// </summary>
        private List<FlashCardsBundle> _allBundles;

        private List<FlashCardsBundle> _currentBundles;

        /// <summary>
        /// Bundle used by Launch, by the statistics popup and for reopening the preview after
        /// statistics closes; the deep-link launch path sets it here.
        /// </summary>
        private FlashCardsBundle _selectedFlashCardsBundle;

        /// <summary>
        /// True while the Flashcards module is registered in the main menu, so add and remove are
        /// dispatched only when availability changes.
        /// </summary>
        private bool _selectorPresent;
        
        private DeepLinkContentSignal _deepLinkContentSignal;

        protected override void Awake()
        {
            base.Awake();
            ApplicationInitializedSignal.AddListener(Init);
            _currentView = GetComponent<FlashCardsSelectorView>();
            _currentView.Init();
            // Earlier listeners are cleared so this button runs only the handler added below.
            _currentView.closePopUpButton.onClick.RemoveAllListeners();
            _currentView.closePopUpButton.onClick.AddListener(
                () => Signals.Get<MainMenuShowModuleSignal>().Dispatch(MainMenuModuleId.Flashcards));
            
            _currentView.statisticsButton.onClick.RemoveAllListeners();
            _currentView.statisticsButton.onClick.AddListener(OpenStatisticsPopup);

            // Searching starts from `_allBundles`, not `_currentBundles`, so typed text ignores
            // the dropdown filters.
            _currentView.searchField.onValueChanged.AddListener(SearchCase);
            _currentView.searchField.onSelect.AddListener(_ =>
                Signals.Get<KeyboardOpenSignal>().Dispatch(_currentView.searchField.gameObject,
                    KeyboardAnchorType.Right));

            _currentView.AddFilterListener(FilterCases);
            _currentView.launchButton.onClick.AddListener(() => Launch().Forget());
            // Closing statistics returns the user to the preview of the same bundle.
            _currentView.OnCloseStatistics += () => OpenPreviewPopup(_selectedFlashCardsBundle);
            Signals.Get(out this._deepLinkContentSignal);
            _deepLinkContentSignal.AddListener(DeepLinkContentHandler);
        }

        private void DeepLinkContentHandler(IDeepLinkConfig config)
        {
            // Only the card show and launch configs are handled; any other deep link is ignored.
            if(!( config is DeepLinkCardsLaunchConfig ) && !(config is DeepLinkCardsShowConfig)) return;
            // A non-numeric id and an id with no matching bundle both raise the same warning.
            if (!int.TryParse(config.Id, out int bundleId))
            {
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(374), 24), nameof(DeepLinkContentHandler));
                return;
            }
            FlashCardsBundle bundle = _allBundles.FirstOrDefault(c => c.Id == bundleId);
            if (bundle == null)
            {
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(374), 24), nameof(DeepLinkContentHandler));
                return;
            }
            switch (config)
            {
                // Show opens the Flashcards module and then the bundle preview, while launch
                // starts the bundle directly without showing the menu.
                case DeepLinkCardsShowConfig:
                    Signals.Get<MainMenuShowModuleSignal>().Dispatch(MainMenuModuleId.Flashcards,
                        nameof(DeepLinkContentHandler));
                    OpenPreviewPopup(bundle);
                    break;
                case DeepLinkCardsLaunchConfig:
                    _selectedFlashCardsBundle = bundle;
                    Launch().Forget();
                    break;
            }
        }

        /// <summary>
        /// Waits for loading to finish, pauses one second and starts the session. It then waits two
        /// frames before polling `IsRunning` once per frame, and shows the Flashcards module when
        /// the session ends. Exceptions are swallowed, and Finish is called in every case.
        /// </summary>
        private async UniTaskVoid Launch()
        {
            var loadingStatus = await LoadFlashCards(_selectedFlashCardsBundle);
            await UniTask.WaitUntil(() => loadingStatus.Ready);
            await UniTask.Delay(TimeSpan.FromSeconds(1));
            _flashCardsController.Launch(_selectedFlashCardsBundle);
            try
            {
                await UniTask.WaitForEndOfFrame();
                await UniTask.WaitForEndOfFrame();
                while (_flashCardsController.IsRunning())
                    await UniTask.WaitForEndOfFrame();
                Signals.Get<MainMenuShowModuleSignal>().Dispatch(MainMenuModuleId.Flashcards);
            }
            catch (Exception)
            {
            }
            finally
            {
                _flashCardsController.Finish(); // close flash cards
            }
        }

        private void SearchCase(string query)
        {
            _currentView.SetActiveBundles(CaseSearchingFilter(_allBundles, query));
        }

        /// <summary>
        /// Case-insensitive substring match, so "card" matches "Flash Cards"; a null or empty query
        /// returns the same list instance unchanged.
        /// </summary>
        private List<FlashCardsBundle> CaseSearchingFilter(List<FlashCardsBundle> currentBundles, string query)
        {
            if (!string.IsNullOrEmpty(query))
            {
                return currentBundles.Where(x => x.Name.ToLower().Contains(query.ToLower())).ToList();
            }

            return currentBundles;
        }

        /// <summary>
        /// Runs on the application-initialized signal; the flag releases the first wait in
        /// OnEnvironmentFilterChange.
        /// </summary>
        private void Init() => EnvironmentFilter.Initialized = true;

        /// <summary>
        /// Handed to the main menu as the module's show/hide callback; does nothing before the view
        /// is found.
        /// </summary>
        private void SetActivePanel(bool active)
        {
            if (_currentView == null)
            {
                return;
            }

            _currentView.SetActivePanel(active);
        }

        protected override async UniTask OnEnvironmentFilterChange()
        {
            _initCts?.Cancel();
            _initCts = new CancellationTokenSource();
            
            // If a newer call cancels the token, this wait throws, so the older call never
            // rebuilds the list.
            await UniTask.WaitUntil(() => EnvironmentFilter.Initialized, cancellationToken: _initCts.Token);
            await UniTask.WaitUntil(() => _flashCardsRef.Ready, cancellationToken: _initCts.Token);

            _allBundles = GetAvailableBundles();
            _currentBundles = _allBundles;
            // Assigning through `text` fires `onValueChanged`, so SearchCase shows the full list
            // before FilterCases replaces it.
            _currentView.searchField.text = "";

            if (_allBundles.Any())
            {
                InitFilters();

                FilterCases();


                if (!_selectorPresent)
                {
                    // Registers the module only on the transition from no bundles to some bundles.
                    Signals.Get<MainMenuAddModuleSignal>().Dispatch(new(MainMenuModuleId.Flashcards, tabletIcon, SetActivePanel, _currentView.selectorRoot.transform, 2));
                    _selectorPresent = true;
                }
            }
            else if (_selectorPresent)
            {
                Signals.Get<MainMenuRemoveModuleSignal>().Dispatch(MainMenuModuleId.Flashcards);
                _selectorPresent = false;
            }
        }

        protected override MainMenuModuleId GetControllerModuleName() => MainMenuModuleId.Flashcards;

        /// <summary>
        /// Collects every specialization and competence id used by any bundle. Each dropdown offers
        /// only the database entries whose id, compared as a string, appears in that set, sorted by
        /// name.
        /// </summary>
        private void InitFilters()
        {
            HashSet<string> allSpecs = new HashSet<string>();
            HashSet<string> allCompetences = new HashSet<string>();
            foreach (FlashCardsBundle bundle in _allBundles)
            {
                bundle.SpecializationIds?.ForEach(spec => allSpecs.Add(spec));
                bundle.CompetencesIds?.ForEach(comp => allCompetences.Add(comp));
            }

            _currentView.InitFilter(Filter.Type.Specialization, TextData.Get(64),
                _dbRef.SpecializationFilters
                    .Where(x => allSpecs.Contains(x.Value.Id.ToString()))
                    .Select(x => x.Value.Name)
                    .OrderBy(x => x).ToList());

            _currentView.InitFilter(Filter.Type.Competence, TextData.Get(67),
                _dbRef.CompetenceFilters.Where(x => allCompetences.Contains(x.Value.Id.ToString()))
                    .Select(x => x.Value.Name)
                    .OrderBy(x => x).ToList());
        }

        /// <summary>
        /// Maps each selected option name back to an id through the first database entry with that
        /// name. For example, if the name resolves to Id 5, the bundles kept are those whose list
        /// contains "5" or whose list is null. If no selection or no matching entry exists, that
        /// filter is skipped.
        /// </summary>
        private void FilterCases()
        {
            _currentBundles = _allBundles;
            string selectedSpecialization = _currentView.GetFilterOptionText(Filter.Type.Specialization);
            if (selectedSpecialization != null)
            {
                string specializationId = _dbRef.SpecializationFilters.Values
                    .FirstOrDefault(x => x.Name == selectedSpecialization)?.Id.ToString();

                if (specializationId != null)
                {
                    _currentBundles = _currentBundles.Where(x =>
                        x.SpecializationIds == null || x.SpecializationIds.Contains(specializationId)).ToList();
                }
            }

            string selectedCompetence = _currentView.GetFilterOptionText(Filter.Type.Competence);
            if (selectedCompetence != null)
            {
                string competenceId = _dbRef.CompetenceFilters.Values.FirstOrDefault(x => x.Name == selectedCompetence)
                    ?.Id.ToString();

                if (competenceId != null)
                {
                    _currentBundles = _currentBundles.Where(x =>
                        x.CompetencesIds == null || x.CompetencesIds.Contains(competenceId)).ToList();
                }
            }

            // Cleared without notification, so SearchCase does not fire and undo the dropdown
            // filtering.
            _currentView.searchField.SetTextWithoutNotify("");
            _currentView.SetActiveBundles(_currentBundles);
        }

        /// <summary>
        /// Takes the union of bundle ids across the user's packs, skipping packs with no list, and
        /// keeps the matching bundles sorted by name. Beta bundles are removed unless dev mode is
        /// on. On an exception it logs the error and returns the list as built so far.
        /// </summary>
        private List<FlashCardsBundle> GetAvailableBundles()
        {
            List<FlashCardsBundle> availableBundlesList = new List<FlashCardsBundle>();
            try
            {
                List<CallarixPack> userPacks = EnvironmentFilter.AvailableCallarixPacks;
                var availableBundlesIds = new HashSet<int>(userPacks
                    .Where(pack => pack.FlashCardBundlesIds != null).SelectMany(pack => pack.FlashCardBundlesIds));
                List<FlashCardsBundle> allBundles = _flashCardsRef.FlashCardsBundles;
                
                availableBundlesList.AddRange(allBundles.Where(b => availableBundlesIds.Contains(b.Id))
                        .OrderBy(b => b.Name)); 
                
                
                if (!EnvironmentFilter.IsDevMode)
                {
                    availableBundlesList.RemoveAll(b => b.DevelopmentStatus == DevelopmentStatus.Beta);
                }


                return availableBundlesList;
            }
            catch (Exception ex)
            {
                Debug.LogError("[FlashCardsSelecorConroller] Can't get available flash card bundles => " + ex);
                return availableBundlesList;
            }
        }

        private void OpenStatisticsPopup()
        {
            // The popup is registered with the main menu on every open, then shown.
            Signals.Get<MainMenuAddPopupSignal>().Dispatch(new (MainMenuPopupId.FlashCardsStatistics, _currentView.SetActiveStatisticsPopUp, _currentView.statisticsPopUpRoot.transform));
            Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.FlashCardsStatistics);

            _currentView.SetStatisticsPopUpInfo(_selectedFlashCardsBundle).Forget();
        }

        public bool IsRunning() => _flashCardsController.IsRunning();

        /// <summary>
        /// Does nothing when no session is running; otherwise waits for the controller to finish.
        /// </summary>
        public async UniTask Interrupt()
        {
            if (!IsRunning())
            {
                return;
            }

            await _flashCardsController.Finish();
        }

        public bool IsLoading()
        {
            return _flashCardsController.IsLoading;
        }

        private void SetPreview(string previewId)
        {
            // The downloaded preview is delivered to the view through `SetPreview`.
            _previewDownloader.ShowPreview(previewId, 2, _currentView.SetPreview);
        }

        protected override void OnDestroy()
        {
            // Removes the two signal listeners added in Awake.
            base.OnDestroy();
            ApplicationInitializedSignal?.RemoveListener(Init);
            _deepLinkContentSignal?.RemoveListener(DeepLinkContentHandler);
        }
    }
}
