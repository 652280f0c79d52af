/*
 * Builds the list of complex course groups that the environment filter allows, hands it to the
 * view on the same GameObject, and adds or removes the main menu module depending on whether any
 * group is available. Awake hooks the application-initialized signal, whose handler sets the flag
 * that OnEnvironmentFilterChange waits on before it rebuilds the list and resets the search.
 * Search text narrows the cached full list. OpenPopup fills and shows the details popup, and
 * SetActivePanel shows it again when the panel is reopened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Books.V2;
using Core.Selector;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static Core.Common.Extensions;

namespace CoreNonVr.ComplexCourses
{
    public class ComplexCoursesSelectorController : CaseDependentController
    {
        [SerializeField] private Sprite mainMenuSprite;
        
        [Inject] public DbRef DbRef;

        /// <summary>
        /// Taken from the same GameObject in Awake; every other method here depends on it.
        /// </summary>
        private ComplexCoursesSelectorView _currentView;
        /// <summary>
        /// Replaced on each filter change, so only the newest wait for initialization goes on to
        /// rebuild the list.
        /// </summary>
        private CancellationTokenSource _initCts;
        /// <summary>
        /// Unfiltered result of the last filter change; search always filters this list rather than
        /// the one on screen, so clearing the query brings back every group.
        /// </summary>
        private List<CourseGroup> _allCourses;

        /// <summary>
        /// Set by OpenPopup and cleared by the view's close button once the top-level group is
        /// closed; SetActivePanel reads it to decide whether to show the popup again.
        /// </summary>
        public bool detailsPopUpPresent;
        /// <summary>
        /// Tracks whether the module is registered with the main menu, so add and remove are each
        /// dispatched only on a change.
        /// </summary>
        private bool _selectorPresent;

        protected override void Awake()
        {
            base.Awake();
            ApplicationInitializedSignal.AddListener(Init);

            _currentView = GetComponent<ComplexCoursesSelectorView>();
            _currentView.searchField.onValueChanged.AddListener(SearchCourse);
        }

        private void SearchCourse(string query)
        {
            _currentView.SetActiveCourses(CourseSearchingFilter(_allCourses, query));
        }

        /// <summary>
        /// A null or empty query returns the same list instance. Otherwise a new list is built by
        /// case-insensitive substring match on Name, e.g. "fire" keeps "Fire Safety" and
        /// "Wildfire".
        /// </summary>
        private static List<CourseGroup> CourseSearchingFilter(List<CourseGroup> activeCourses, string query)
        {
            if (!string.IsNullOrEmpty(query))
            {
                return activeCourses.Where(x => x.Name.ToLower().Contains(query.ToLower())).ToList();
            }

            return activeCourses;
        }

        /// <summary>
        /// Only sets the flag that OnEnvironmentFilterChange waits for.
        /// </summary>
        private void Init()
        {
            EnvironmentFilter.Initialized = true;
        }

        /// <summary>
        /// Given to the main menu as the module's toggle callback. On hide it only hides the panel;
        /// on show it also shows the details popup again if one was left open.
        /// </summary>
        private void SetActivePanel(bool active)
        {
            _currentView.SetActivePanel(active);
            if (!active)
            {
                return;
            }

            if (!detailsPopUpPresent)
            {
                return;
            }

            Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.ComplexCourseDetail);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ApplicationInitializedSignal?.RemoveListener(Init);
        }

        protected override async UniTask OnEnvironmentFilterChange()
        {
            // Cancelling the earlier token makes that call's pending WaitUntil throw
            // OperationCanceledException instead of finishing.
            _initCts?.Cancel();
            _initCts = new CancellationTokenSource();

            await UniTask.WaitUntil(() => EnvironmentFilter.Initialized, cancellationToken: _initCts.Token);

            _currentView.devMode = EnvironmentFilter.IsDevMode;

            _allCourses = GetAvailableCourses();

            // The search box is emptied so that the text on screen matches the unfiltered list set
            // next.
            _currentView.searchField.text = "";
            _currentView.SetActiveCourses(_allCourses);

            // The module exists only while at least one group is available, and is removed when
            // the list becomes empty.
            if (_allCourses.Any())
            {
                if (!_selectorPresent)
                {
                    Signals.Get<MainMenuAddModuleSignal>().Dispatch(new MainMenuAddModuleSignal.Config(MainMenuModuleId.ComplexCourses, mainMenuSprite, SetActivePanel, _currentView.selectorRoot.transform));
                    _selectorPresent = true;
                }
            }
            else if (_selectorPresent)
            {
                Signals.Get<MainMenuRemoveModuleSignal>().Dispatch(MainMenuModuleId.ComplexCourses);
                _selectorPresent = false;
            }
        }

        protected override MainMenuModuleId GetControllerModuleName()
        {
            return MainMenuModuleId.ComplexCourses;
        }


        private List<CourseGroup> GetAvailableCourses()
        {
            var activeCourses = new List<CourseGroup>();
            try
            {
                // Course ids from every pack are merged, and packs with a null id list are
                // skipped; duplicate ids do no harm since the list is only used for Contains.
                var availableCourseIds = 
                    EnvironmentFilter.AvailableCallarixPacks
                        .Where(pack => pack.ComplexCoursesIds != null)
                        .SelectMany(pack => pack.ComplexCoursesIds)
                        .ToList();

                var topLevelGroup = DbRef.CourseTopGroups;

                // Keeps the top-level groups whose Id appears in the pack list, sorted by Name.
                activeCourses.AddRange(
                    topLevelGroup
                        .Where(cc => availableCourseIds.Contains(cc.Id))
                        .OrderBy(cc => cc.Name)
                );

                // Offline, nothing is shown if either cache list is null; otherwise only groups
                // that IsAvailable with the cached scenario and lesson ids are kept.
                if (EnvironmentFilter.IsOffline)
                {
                    if (EnvironmentFilter.CachedScenarioIds == null || EnvironmentFilter.CachedLessonIds == null)
                    {
                        activeCourses = new List<CourseGroup>();
                    }
                    else
                    {
                        activeCourses = activeCourses.Where(cc => cc.IsAvailable(EnvironmentFilter.CachedScenarioIds, EnvironmentFilter.CachedLessonIds)).ToList();
                    }
                }

                return activeCourses;
            }
            catch (Exception e)
            {
                // Returns whatever activeCourses held when the exception was thrown, which may be
                // empty.
                Debug.LogError($"[ComplexCoursesSelector] Can't get available complex courses => {e}");
                return activeCourses;
            }
        }

        /// <summary>
        /// Called by each list cell's button. The popup content is filled before the popup is
        /// registered with SetActivePopUp as its toggle, then it is marked present and shown.
        /// </summary>
        public void OpenPopup(CourseGroup group)
        {
            _currentView.SetPopUpInfo(group, DbRef.LessonSelectorDataList, DbRef.ScenarioSelectorDataList);

            Signals.Get<MainMenuAddPopupSignal>().Dispatch(new MainMenuAddPopupSignal.Config(MainMenuPopupId.ComplexCourseDetail, _currentView.SetActivePopUp, _currentView.popUpRoot.transform));
            detailsPopUpPresent = true;
            Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.ComplexCourseDetail);
        }
    }
}
