/*
 * Runs the course library menu module: at application init it registers itself with the main menu
 * and subscribes to external popup, repeat, report-close and deep-link signals. It builds the list
 * of courses the environment allows and opens a preview popup for a chosen course. LaunchCourse
 * waits for prefetching, checks the course's minimal app version, interrupts the last active
 * selector, hides the menu and hands the course to the DCourseController created in Awake.
 * SelectedCourse is the shared state: the popup and deep-link paths set it, and LaunchCourse and
 * the repeat handler read it. OnDestroy removes the listeners added in OnApplicationInit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.ControlInstructions;
using Core.Selector;
using Core.Signals;
using Core.Skin;
using Core.Statistics;
using Core.UI.RecyclingListView;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;
using Application = UnityEngine.Application;

namespace CoreNonVr.RensaVo
{
	public class LibrarySelectorController : CaseSelectorController<DCourseLibraryPreview.Factory, DCourseLibraryPreview>
	{
		/// <summary>
		/// Set by OpenPopup and the deep-link launch path. LaunchCourse reads it, so a repeat
		/// signal relaunches whichever course was last shown or launched.
		/// </summary>
		public LessonSelectorData SelectedCourse;
		
        [Inject]
        private DiContainer _container;
		
		[SerializeField]
		private DCourseController dCourseControllerPrefab;
		
		[SerializeField]
		private Sprite mainMenuIcon;
		
		private DCourseController _dCourseController;
        
        private OpenLibrarySelectorPopupExternalSignal _openLibrarySelectorPopupExternalSignal;
        
        private RepeatCaseFromReportViewerSignal _repeatCaseFromReportViewerSignal;
        
        private CloseReportViewerSignal _closeReportViewerSignal;
        
        private DeepLinkContentSignal _deepLinkContentSignal;
        
		protected override void Awake()
        {
            base.Awake();

            // Created once, through the DI container, so the prefab's injected dependencies are
            // filled. Launching, IsLoading, IsRunning and Interrupt all use this one instance.
            _dCourseController = _container.InstantiatePrefabForComponent<DCourseController>(dCourseControllerPrefab);
        }

		private void OnRepeatCaseSignal()
        {
            // This is a type check, not an identity check: the signal is ignored unless a
            // LibrarySelectorController was the last selector to launch, which LaunchCourse
            // records.
            if (!(ISelectorController.LastActiveController is LibrarySelectorController))
                return;

            LaunchCourse().Forget();
        }

        /// <summary>
        /// Static because it uses no instance state; the module it shows depends only on session
        /// data.
        /// </summary>
        private static void OnCloseReportViewerSignal()
        {
            if (!(ISelectorController.LastActiveController is LibrarySelectorController))
                return;

            MainMenuModuleId closeVia = MainMenuModuleId.RensaVoLibrary;
            
            // When stopped-case data is stored in the session, go back to the case preview module
            // instead of the library list.
            if (!SessionData.Get(SessionData.Key.CallarixCaseStoppedData, Opt<(int chapter, double score)>.None()).IsNone()) 
                closeVia = MainMenuModuleId.CasePreview;
            
            MainMenuShowModuleSignal.Get().Dispatch(closeVia);
        }

		protected override void InitializeView(CaseSelectorView<DCourseLibraryPreview.Factory, DCourseLibraryPreview> caseSelectorView)
		{
			base.InitializeView(caseSelectorView);

			// Launch and clear buttons exist only on LibrarySelectorView, so any other view type
			// is rejected at setup.
			if (caseSelectorView is not LibrarySelectorView libraryView)
			{
				throw new Exception("LibrarySelectorController can only be used with LibrarySelectorView");
			}
			libraryView.clearButton.onClick.AddListener(() => libraryView.searchField.text = string.Empty);
		}

		protected override void ResetSpecialPopUpButtons()
		{
			var libraryView = (LibrarySelectorView) view;
			// Clearing first stops repeated resets from stacking duplicate launch handlers. On
			// click, the launch starts first and the popup buttons are then reset with no score.
			libraryView.launchButton.onClick.RemoveAllListeners();
			libraryView.launchButton.onClick.AddListener(() => LaunchCourse().Forget());
			libraryView.launchButton.onClick.AddListener(() => ResetPopUpButtons(Opt<(int chapter, double score)>.None()));

		}

		protected override List<Case> CaseSearchingFilter(List<Case> currentCases, string query)
		{
			// Case-insensitive substring match on the name; a null or empty query returns the same
			// list unfiltered. For example, the query "Heart" matches a case named "heart basics".
			return string.IsNullOrEmpty(query)
				? currentCases
				: currentCases.Where(x => x.name.ToLower().Contains(query.ToLower())).ToList();
		}

        protected override void OnApplicationInit()
        {
            MainMenuAddModuleSignal.Get().Dispatch(new MainMenuAddModuleSignal.Config(
                id: MainMenuModuleId.RensaVoLibrary,
                icon: mainMenuIcon,
                clickCall: SetActivePanel,
                parent: view.selectorRoot.transform));

            EnvironmentFilter.Initialized = true;

            // Signal instances are kept in fields so that OnDestroy can remove these same
            // listeners.
            Supyrb.Signals.Get(out _openLibrarySelectorPopupExternalSignal);
            _openLibrarySelectorPopupExternalSignal.AddListener(OpenPopupExternal);
            
            Supyrb.Signals.Get(out _repeatCaseFromReportViewerSignal);
            _repeatCaseFromReportViewerSignal.AddListener(OnRepeatCaseSignal);

            Supyrb.Signals.Get(out _closeReportViewerSignal);
            _closeReportViewerSignal.AddListener(OnCloseReportViewerSignal);
            
            Supyrb.Signals.Get(out _deepLinkContentSignal);
            _deepLinkContentSignal.AddListener(DeepLinkContentHandler);
        }

        private void DeepLinkContentHandler(IDeepLinkConfig config)
        {
            // Only lesson show and lesson launch links are handled here; other deep-link configs
            // fall through.
            if (config is not (DeepLinkLessonLaunchConfig or DeepLinkLessonShowConfig))
                return;

            // A course that is missing from AllCases, or marked unavailable, produces a warning
            // and nothing opens.
            var selected = AllCases.FirstOrDefault(c => c.id == config.Id);
            if (selected == null || !selected.available)
            {
                ShowWarningSignal.Get().Dispatch(new Warning1Config(TextData.Get(374)));
                return;
            }

            switch (config)
            {
                // Show switches to the library module and opens the popup; launch skips the popup
                // and starts the course directly.
                case DeepLinkLessonShowConfig:
                    MainMenuShowModuleSignal.Get().Dispatch(MainMenuModuleId.RensaVoLibrary);
                    OpenPopup(selected);
                    break;
                
                case DeepLinkLessonLaunchConfig:
                    SelectedCourse = selected as LessonSelectorData;
                    LaunchCourse().Forget();
                    break;
            }
        }

        protected override MainMenuModuleId GetControllerModuleName() => MainMenuModuleId.RensaVoLibrary;

		private void OpenPopupExternal(OpenLibrarySelectorPopupExternalSignal.Config config)
        {
            // Searches the full lesson list and does not check the available flag. An unknown id
            // throws.
            var selected = DbRef.LessonSelectorDataList.FirstOrDefault(d => d.id == config.LessonId) as LessonSelectorData;
            if (selected == null)
                throw new Exception($"Failed to external open library popup, case with id {config.LessonId} not found or not available");
            OpenPopup(selected);
            
			// Replaces the default close behaviour, so the caller's OnClose runs before the
			// buttons are reset.
			view.closePopUpButton.onClick.RemoveAllListeners();
            view.closePopUpButton.onClick.AddListener(() =>
            {
                config.OnClose?.Invoke();
                ResetPopUpButtons(Opt<(int chapter, double score)>.None());
            });
            
            (view as LibrarySelectorView).launchButton.onClick.AddListener(() => ResetPopUpButtons((0, config.Score)));
        }

        public override bool IsLoading() => _dCourseController.IsLoading;

        public override void OpenPopup(Case @case)
        {
            // The case must be a LessonSelectorData, because the following lines dereference
            // SelectedCourse.
            SelectedCourse = @case as LessonSelectorData;
			
			SetPreview("PVDC" + SelectedCourse.id, type: 1);

            view.SetPopUpInfo(SelectedCourse.name, SelectedCourse.description, "");

			// The popup is registered with the main menu first and then shown by its id.
			MainMenuAddPopupSignal.Get().Dispatch(new MainMenuAddPopupSignal.Config(
                id: MainMenuPopupId.LibrarySelector,
                clickCall: view.SetActivePopUp,
                parent: view.popUpRoot.transform)
            );
            
            MainMenuShowPopupSignal.Get().Dispatch(MainMenuPopupId.LibrarySelector);
        }

        private async UniTaskVoid LaunchCourse()
     	{
            // A true result from DownloadBlocking abandons this launch.
            if (await CasePrefetcher.DownloadBlocking()) return;
     		
     		Debug.Log($"[LibrarySelectorController][VersionComparison] App -> Version: {Application.version}");
     		Debug.Log($"[LibrarySelectorController][VersionComparison] Case -> ID: {SelectedCourse.id} | Version: {SelectedCourse.minimalVersion}");

     		// Comparison uses System.Version. For example, app "1.4.2" against a minimum of "1.5"
     		// gives CompareTo < 0, so the update warning is shown and the launch stops. A
     		// single-part string such as "2" cannot be parsed and lands in the catch.
     		if(!string.IsNullOrEmpty(SelectedCourse.minimalVersion))
     		{
     			try
     			{
     				var currentAppVersion = new Version(Application.version);
     				var caseMinVersion = new Version(SelectedCourse.minimalVersion);

     				if(currentAppVersion.CompareTo(caseMinVersion) < 0)
     				{
     					Debug.Log("[ScenarioSelectorController][VersionComparison] Case minimal version doesn't match current App version. Cancel launcher...");

     					// Accepting the warning dispatches an app update. Refusing it returns to
     					// the case preview if stopped-case data exists, and to the library
     					// otherwise.
     					ShowWarningSignal.Get().Dispatch(new Warning2Config(
     						TextData.Get(441),
     						() =>
     						{
     							Debug.Log("[VersionComparison] User response -> Select update");

     							AppUpdateSignal.Get().Dispatch();
     						},
     						// OnRefuse
     						() =>
     						{
     							Debug.Log("[VersionComparison] User response -> Refusal update");

     							// Don't show anything, just return to preview for current case
     							MainMenuShowModuleSignal.Get().Dispatch(SessionData.Get(SessionData.Key.CallarixCaseStoppedData, Opt<(int chapter, double score)>.None()).IsNone()
     								? MainMenuModuleId.RensaVoLibrary
     								: MainMenuModuleId.CasePreview);
     						}
     					));
     					return;
     				}

     				Debug.Log($"[ScenarioSelectorController][VersionComparison] Version is OK! Launch for ID: {SelectedCourse.id}. Continue launcher...");
     			}
     			catch(Exception ex)
     			{
     				// A parse failure is only logged, and the launch continues without the version
     				// check.
     				Debug.LogError($"Can't parse Version! Check next logs: {ex}");
     				// To not block any cases client can continue case without this check
     			}
     		}
     		else
     		{
     			Debug.Log("[ScenarioSelectorController][VersionComparison] Case minimal version is empty. Continue launcher...");
     		}

     		// The previous selector's course is finished before this controller claims
     		// LastActiveController. On a retry this is the controller itself.
     		if (ISelectorController.LastActiveController != null) await ISelectorController.LastActiveController.Interrupt();
            ISelectorController.LastActiveController = this;
            
			view.SetActivePanel(false);
			
			MainMenuToggleVisibilitySignal.Get().Dispatch(false);
			
			// Close popup if it is still open
			MainMenuRemovePopupSignal.Get().Dispatch(MainMenuPopupId.LibrarySelector);
            
            // Stays null until Launch returns. If Launch throws, it becomes an Exception-type
            // FailedLoadStatus, so PostHandleStatus still receives a status.
            ICaseLoadStatus status = null;
            Loading.Show(TextData.Get(357));
            try
            {
                status = await _dCourseController.Launch(SelectedCourse);

                // An audio-playback failure starts a fresh, unawaited LaunchCourse. That call runs
                // the prefetch and version checks again.
                if (status is FailedLoadStatus { errorType: FailedLoadStatus.ErrorType.AudioPlayback })
                {
                    // Repeat launch
                    LaunchCourse().Forget();
                }
            }
            catch (Exception ex)
            {
                status = new FailedLoadStatus(ex.ToString(), FailedLoadStatus.ErrorType.Exception);
            }
            finally
            {
                // For the audio-playback retry, this attempt skips PostHandleStatus and leaves the
                // loading screen open for the retry to hide.
                if (status is not FailedLoadStatus { errorType: FailedLoadStatus.ErrorType.AudioPlayback })
                {
                    await PostHandleStatus(status, SelectedCourse.id);
                    Loading.Hide();
                }
            }
        }
        
        protected override List<Case> GetAvailableCases()
        {
            var availableCases = new List<Case>();

            try
            {
                // Union of course ids from every pack that has a non-null list; an id listed by
                // several packs appears once.
                var availableCourses = new HashSet<string>(
                    EnvironmentFilter.AvailableCallarixPacks
                        .Where(pack => pack.CoursesIds != null)
                        .SelectMany(pack => pack.CoursesIds)
                );

                if (!DbRef.LessonSelectorDataList.Any()) return availableCases;

                // Nameless records are dropped. Each remaining record's available flag is
                // overwritten here, on the objects held in DbRef.
                List<Case> allCasesV2 = DbRef.LessonSelectorDataList
                    .Where(x => !string.IsNullOrEmpty(x.name))
                    .Select(x =>
                    {
                        x.available = availableCourses.Contains(x.id);
                        return (Case)x;
                    })
                    .ToList();

                // Available courses come first, then unavailable ones, each group sorted by name.
                availableCases.AddRange(allCasesV2.Where(x => x.available).OrderBy(x => x.name));
                availableCases.AddRange(allCasesV2.Where(x => !x.available).OrderBy(x => x.name));

                // Outside dev mode, only status "1" or "2" is kept. A status "2" course is then
                // removed when its id is in no pack.
                if (!EnvironmentFilter.IsDevMode)
                {
                    availableCases = availableCases
                        .Where(x => x.status is ("1" or "2")).ToList();

                    var hiddenCases = availableCases.Where(x =>
                        x.status == "2").ToList();
                    // Remove cases that are hidden and not available
                    availableCases.RemoveAll(x => availableCourses.Contains(x.id) == false &&
                                                  hiddenCases.Any(c => c.id == x.id));
                }

                // Unavailable courses are dropped here, so the result holds only available
                // courses, in name order.
                availableCases = availableCases
                    .Where(x => x.available).ToList();

                // Offline, only cached lessons remain, and a null cache list yields no courses.
                if (EnvironmentFilter.IsOffline)
                {
                    if (EnvironmentFilter.CachedLessonIds is null) availableCases = new List<Case>();
                    else availableCases = availableCases.Where(a => EnvironmentFilter.CachedLessonIds.Contains(a.id)).ToList();
                }

                return availableCases;
            }
            catch (Exception ex)
            {
                // On an exception, whatever was gathered before the failure is returned.
                UnityEngine.Debug.LogError($"[ScenarioSelector] Can't get available cases => {ex}");
                return availableCases;
            }
        }
        

        public override bool IsRunning() => _dCourseController.IsRunning();

        /// <summary>
        /// Finishes the course synchronously and returns a completed task, so callers' awaits
        /// resume immediately.
        /// </summary>
        public override UniTask Interrupt()
        {
            _dCourseController.FinishCourseIfActive();
            return UniTask.CompletedTask;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Null-conditional because OnApplicationInit may not have run, in which case the
            // fields are still unset.
            _openLibrarySelectorPopupExternalSignal?.RemoveListener(OpenPopupExternal);
            _repeatCaseFromReportViewerSignal?.RemoveListener(OnRepeatCaseSignal);
            _closeReportViewerSignal?.RemoveListener(OnCloseReportViewerSignal);
            _deepLinkContentSignal?.RemoveListener(DeepLinkContentHandler);
        }

        public DCourseController GetCourseController() => _dCourseController;
    }
}
