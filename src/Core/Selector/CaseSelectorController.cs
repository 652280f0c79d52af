/*
 * Base for a selector screen that lists cases in a recycling list view, narrowed by dropdowns, a
 * search box and the environment. On each environment change, OnEnvironmentFilterChange waits for
 * the filter to be initialized, asks the subclass for its available cases, rebuilds the dropdown
 * options and runs FilterCases. FilterCases narrows the list, marks each case's download status
 * from the cached id lists and reapplies the search. Search runs on the filtered list, not the
 * full one. ResetPopUpButtons resets the popup buttons and the selected course info stored in
 * session data.
 */
namespace Core.Selector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Bluetooth.CodeBase.BleModules;
    using Books;
    using Books.V2;
    using Common;
    using Cysharp.Threading.Tasks;
    using Livepalp;
    using Preview;
    using RTLTMPro;
    using Signals;
    using Supyrb;
    using UI.RecyclingListView;
    using UnityEngine.Events;
    using Zenject;

    public abstract class CaseSelectorController<T0, T1> : CaseDependentController, ISelectorController
        where T0 : PlaceholderFactory<T1>
        where T1 : RecyclingListViewItem
    {
        [Inject] private PreviewDownloader _previewDownloader;

        [Inject] protected DbRef DbRef;
        [Inject] protected IBleController BleController;
        [Inject] protected LivePalpController LivePalpController;

        protected CaseSelectorView<T0, T1> view;
        /// <summary>
        /// The full list from GetAvailableCases, rebuilt on every environment change.
        /// </summary>
        protected List<Case> AllCases;

        /// <summary>
        /// AllCases after dropdown and multiplayer filtering; search results go only to the view
        /// and never replace this list.
        /// </summary>
        private List<Case> _currentCases;
        /// <summary>
        /// Lets a newer environment change cancel an older one that is still waiting for
        /// initialization.
        /// </summary>
        private CancellationTokenSource _initCts;
        private NewCaseCachedSignal _newCaseCachedSignal;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The base Awake fetches ApplicationInitializedSignal, but its listener is added in
            // this class, so it is removed here.
            ApplicationInitializedSignal?.RemoveListener(OnApplicationInit);
            _newCaseCachedSignal?.RemoveListener(OnNewCaseCachedSignal);
        }

        protected override void Awake()
        {
            base.Awake();

            // The view must sit on the same GameObject, because InitializeView and every later
            // step dereference it.
            view = GetComponent<CaseSelectorView<T0, T1>>();
            InitializeView(view);

            // The second argument is the listener order: 50 for the case selector module and 100
            // for the others.
            ApplicationInitializedSignal.AddListener(
                OnApplicationInit,
                GetControllerModuleName() is MainMenuModuleId.CaseSelectorShow ? 50 : 100);

            Signals.Get(out _newCaseCachedSignal);
            _newCaseCachedSignal.AddListener(OnNewCaseCachedSignal);
        }

        protected abstract void OnApplicationInit();

        /// <summary>
        /// Cached ids are reread first. With refresh, the whole list is rebuilt; otherwise only
        /// download statuses are updated.
        /// </summary>
        private void OnNewCaseCachedSignal(bool withRefresh)
        {
            EnvironmentFilter.SetCachedCaseIds();

            if (withRefresh)
            {
                OnEnvironmentFilterChange().Forget();
                return;
            }

            OnCaseDownloadedInBackground();
        }

        protected virtual void InitializeView(CaseSelectorView<T0, T1> caseSelectorView)
        {
            caseSelectorView.Init();
            caseSelectorView.searchField.onValueChanged.AddListener(SearchCase);
            caseSelectorView.AddFilterListener(FilterCases);
            // The screen starts with no course selected.
            ResetPopUpButtons(Opt<(int, double)>.None());
        }

        protected void ResetPopUpButtons(Opt<(int LevelId, double RequiredTimeInSec)> courseInfo)
        {
            if (courseInfo.IsSome(out var info))
            {
                UnityEngine.Debug.Log($"[CSC] Set course required info: SOME, {info.LevelId}, {info.RequiredTimeInSec}");
            }
            else
            {
                UnityEngine.Debug.Log("[CSC] Set course required info: NONE");
            }
            
            // PostHandleStatus reads this value to choose which menu module to show after a failed
            // launch.
            SessionData.Set(SessionData.Key.SelectedCourseInfo, courseInfo);
            // Clearing first keeps repeated resets from stacking close handlers.
            view.closePopUpButton.onClick.RemoveAllListeners();
            view.closePopUpButton.onClick.AddListener(() =>
            {
                Signals.Get<MainMenuShowModuleSignal>().Dispatch(GetControllerModuleName());
            });
            ResetSpecialPopUpButtons();
        }

        protected void ResetPopUpButtons() => ResetPopUpButtons(Opt<(int, double)>.None());

        protected abstract void ResetSpecialPopUpButtons();

        /// <summary>
        /// Main-menu callback: shows or hides this selector's panel.
        /// </summary>
        protected void SetActivePanel(bool active) => view.SetActivePanel(active);

        private void SearchCase(string query)
        {
            view.SetActiveCases(CaseSearchingFilter(_currentCases, query));
        }

        protected abstract List<Case> CaseSearchingFilter(List<Case> currentCases, string query);

        private void InitFilters()
        {
            // Options are sorted display names; FilterCases maps the chosen name back to an id.
            view.InitFilter(Filter.Type.Specializations, Books.TextData.Get(64),
                DbRef.SpecializationFilters.Values.Select(x => x.Name)
                    .OrderBy(x => x)
                    .ToList());
            view.InitFilter(Filter.Type.Skills, Books.TextData.Get(66),
                DbRef.SkillFilters.Values.Select(x => x.Name).OrderBy(x => x).ToList());
            view.InitFilter(Filter.Type.Competences, Books.TextData.Get(67),
                DbRef.CompetenceFilters.Values.Select(x => x.Name).OrderBy(x => x).ToList());
        }

        private void FilterCases()
        {
            // Each pass starts from the full list, so earlier selections do not accumulate.
            _currentCases = AllCases;

            var selectedSpecialization = view.GetFilterOptionText(Filter.Type.Specializations);
            if (selectedSpecialization != null)
            {
                // A name maps to the first entry with that name; if none matches, this dropdown
                // leaves the list unfiltered. Cases with a null id list carry no restriction and
                // always pass.
                var specializationId = DbRef
                    .SpecializationFilters.Values.FirstOrDefault(x => x.Name == selectedSpecialization)?.Id.ToString();
                if (specializationId != null)
                {
                    _currentCases = _currentCases.Where(x => x.specializationIds == null ||
                                                             x.specializationIds.Contains(specializationId)).ToList();
                }
            }

            var selectedSkills = view.GetFilterOptionText(Filter.Type.Skills);
            if (selectedSkills != null)
            {
                var selectedSkillId = DbRef.SkillFilters.Values.FirstOrDefault(x => x.Name == selectedSkills)?.Id
                    .ToString();
                if (selectedSkillId != null)
                {
                    _currentCases =
                        _currentCases.Where(x => x.skillsIds == null ||
                                                 x.skillsIds.Contains(selectedSkillId)).ToList();
                }
            }

            var selectedCompetence = view.GetFilterOptionText(Filter.Type.Competences);
            if (selectedCompetence != null)
            {
                var competenceId = DbRef.CompetenceFilters.Values
                    .FirstOrDefault(x => x.Name == selectedCompetence)?.Id.ToString();
                if (competenceId != null)
                {
                    _currentCases =
                        _currentCases.Where(x => x.competencesIds == null ||
                                                 x.competencesIds.Contains(competenceId)).ToList();
                }
            }

            // Multiplayer mode keeps only scenarios that allow it, and lessons are dropped.
            if (EnvironmentFilter.IsMultiplayerMode)
            {
                _currentCases = _currentCases.Where(x => x is ScenarioSelectorData { IsCanUseMultiplayer: true })
                    .ToList();
            }

            // Download status is true or false from the cached id list for the case's kind, or
            // None while that list is null; any other case type throws.
            _currentCases.ForEach(c =>
            {
                c.downloadStatus = c switch
                {
                    ScenarioSelectorData => EnvironmentFilter.CachedScenarioIds?.Contains(c.id) ?? Opt<bool>.None(),
                    LessonSelectorData => EnvironmentFilter.CachedLessonIds?.Contains(c.id) ?? Opt<bool>.None(),
                    _ => throw new ArgumentOutOfRangeException(nameof(c), c, null)
                };
            });

            // Reapplies the current search text to the newly filtered list and pushes the result
            // to the view.
            SearchCase(view.searchField.text);
        }

        /// <summary>
        /// Updates statuses on every case without rebuilding the lists or resetting the search or
        /// dropdowns.
        /// </summary>
        private void OnCaseDownloadedInBackground()
        {
            AllCases.ForEach(c =>
            {
                c.downloadStatus = c switch
                {
                    ScenarioSelectorData => EnvironmentFilter.CachedScenarioIds?.Contains(c.id) ?? Opt<bool>.None(),
                    LessonSelectorData => EnvironmentFilter.CachedLessonIds?.Contains(c.id) ?? Opt<bool>.None(),
                    _ => throw new ArgumentOutOfRangeException(nameof(c), c, null)
                };
            });
        }

        /// <summary>
        /// The downloader passes its result to view.SetPreview.
        /// </summary>
        protected void SetPreview(string previewId, int type)
        {
            _previewDownloader.ShowPreview(previewId, type, view.SetPreview);
        }

        protected override async UniTask OnEnvironmentFilterChange()
        {
            // Cancelling the previous token ends any call still waiting, so quick successive
            // changes rebuild only once, for the latest state.
            _initCts?.Cancel();
            _initCts = new CancellationTokenSource();

            await UniTask.WaitUntil(() => EnvironmentFilter.Initialized, cancellationToken: _initCts.Token);

            AllCases = GetAvailableCases();
            _currentCases = AllCases;

            // Each rebuild clears the search and recreates the dropdown options from DbRef before
            // filtering.
            view.searchField.text = "";
            InitFilters();
            FilterCases();

            // Cached ids are reread after filtering, for later status updates; this also cancels
            // the filter's initial background load.
            EnvironmentFilter.SetCachedCaseIds();
        }

        protected abstract List<Case> GetAvailableCases();

        public abstract bool IsRunning();

        public abstract UniTask Interrupt();

        public abstract bool IsLoading();

        public abstract void OpenPopup(Case @case);
    }
}
