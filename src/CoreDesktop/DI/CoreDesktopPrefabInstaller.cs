/*
 * Registers the desktop build's services and UI controllers with the Zenject container. Most
 * modules are bound from prefabs assigned in the inspector, and the rest are bound to plain
 * classes. Some are instantiated outright during installation. InstallBindings runs every private
 * installer once, in a fixed order. Bindings marked NonLazy, and the direct instantiations, create
 * their objects when the container is built. The other bindings wait until something first asks
 * for them.
 */
namespace CoreDesktop.DI {
	using Core.Manipulation;
	using Core.Miscellaneous;
	using Core.SceneLoader;
	using Core.Debriefing;
	using Core.DevelopersMode;
	using Core.DownloadConfirmer;
	using Core.Expo;
	using Core.Loading;
	using Core.Profile;
	using Core.ScenarioSelector;
	using Core.SpeechRecognition;
	using Core.Warning;
	using CoreDesktop.AppControls;
	using CoreDesktop.Screenshot;
	using CoreDesktop.SpeechRecognition;
	using CoreNonVr.AppControls;
	using CoreNonVr.ComplexCourses;
	using CoreNonVr.RensaVo;
	using CoreNonVr.FlashCards.Selector;
	using CoreNonVr.Loading;
	using UnityEngine;
	using Zenject;

	public class CoreDesktopPrefabInstaller : MonoInstaller {
		/// <summary>
		/// Each prefab field below is set in the Unity inspector and is read only during
		/// InstallBindings, so an unassigned field surfaces when the container is built or first
		/// resolves that binding.
		/// </summary>
		[Header("Loading")]
		[SerializeField]
		private LoadingController loadingDesktopPrefab;

		[Header("ComplexCourses")]
		[SerializeField]
		private GameObject complexCoursesSelectorDesktopPrefab;

		[Header("Warning")]
		[SerializeField]
		private WarningController warningDesktopPrefab;

		[Header("Library")]
		[SerializeField]
		private LibrarySelectorController librarySelectorDesktopPrefab;

		[Header("AppControls")]
		[SerializeField]
		private AppControlsDesktop appControlsDesktopPrefab;

		[Header("ScenarioSelector")]
		[SerializeField]
		private ScenarioSelectorController scenarioSelectorDekstopPrefab;

		[Header("FlashCardsSelector")]
		[SerializeField]
		private FlashCardsSelectorController flashCardsSelectorDesktopPrefab;

		[Header("Profile")]
		[SerializeField]
		private ProfileController profileDesktopPrefab;

		[Header("Dev Mode")]
		[SerializeField]
		private DevelopersModeController developersModeDesktopPrefab;

		[Header("Debriefing")]
		[SerializeField]
		private DebriefingController debriefingDesktopPrefab;

		[Header("Manipulation")]
		[SerializeField]
		private GameObject manipulationDesktopPrefab;

		/// <summary>
		/// Order matters only for the direct instantiations (warning, screenshot, expo, developers
		/// mode): they are injected the moment their installer runs, before the later installers in
		/// this list have added their bindings.
		/// </summary>
		public override void InstallBindings() {
			InstallSpeechRecognition();
			InstallLoadingModule();
			InstallDownloadConfirmerModule();
			InstallComplexCourses();
			InstallWarningModule();
			InstallLibrary();
			InstallAppControls();
			InstallScreenshotGenerator();
			InstallExpo();
			InstallScenarioSelector();
			InstallFlashCardsSelector();
			InstallProfileModule();
			InstallDevelopersModeModule();
			InstallDebriefing();
			InstallManipulation();
			InstallSceneLoader();
			InstallFileOpener();
		}
		
		private void InstallFileOpener() {
			Container.Bind<IFileOpener>().To<FileOpenerDefault>().AsSingle();
		}

		private void InstallSpeechRecognition() {
			// NonLazy makes the container create the provider at startup instead of waiting for a
			// consumer, while the wake-word recognizer stays lazy.
			Container.Bind<ISpeechRecognizerProvider>().To<SpeechRecognizerProvider>().AsSingle().NonLazy();
			Container.Bind<IWakeWordRecognizer>().To<CoreDesktop.SpeechRecognition.Vosk.VoskWakeWordRecognizer>().AsSingle();
		}

		private void InstallLoadingModule() {
			// Without NonLazy the loading prefab is instantiated only when ILoading is first
			// resolved, and AsSingle keeps that one instance for all later requests.
			Container.Bind<ILoading>().FromComponentInNewPrefab(loadingDesktopPrefab).AsSingle();
		}

		private void InstallDownloadConfirmerModule() {
			Container.Bind<IDownloadConfirmer>().To<AlwaysAllowDownloadConfirmer>().AsSingle();
		}

		private void InstallComplexCourses() {
			// The prefab is a plain GameObject, so the controller component is looked up on the
			// new instance, which NonLazy creates at startup.
			Container.Bind<ComplexCoursesSelectorController>().FromComponentsInNewPrefab(complexCoursesSelectorDesktopPrefab).AsSingle().NonLazy();
		}

		private void InstallWarningModule() {
			// The prefab is instantiated and injected right away but never bound, so nothing can
			// resolve the warning controller from the container.
			Container.InstantiatePrefab(warningDesktopPrefab);
		}

		private void InstallLibrary() {
			// Both contract types resolve from components on a single new instance of the library
			// prefab, because AsSingle shares it.
			Container.Bind<LibrarySelectorController, RecyclingListViewDiCourseLibraryPreview>().FromComponentsInNewPrefab(librarySelectorDesktopPrefab).AsSingle().NonLazy();
		}

		private void InstallAppControls() {
			Container.Bind<IAppControls>().FromComponentInNewPrefab(appControlsDesktopPrefab).AsSingle();
		}

		private void InstallScreenshotGenerator() {
			// Adds the component to a fresh empty GameObject and injects it immediately, with no
			// binding.
			Container.InstantiateComponentOnNewGameObject<ScreenshotGenerator>();
		}

		private void InstallExpo() {
			Container.InstantiateComponentOnNewGameObject<ExpoManager>();
		}

		private void InstallScenarioSelector() {
			// Only the interfaces the controller implements are bound, so asking for the concrete
			// ScenarioSelectorController type will not resolve.
			Container.BindInterfacesTo<ScenarioSelectorController>().FromComponentInNewPrefab(scenarioSelectorDekstopPrefab).AsSingle();
		}

		private void InstallFlashCardsSelector() {
			Container.Bind<FlashCardsSelectorController>().FromComponentsInNewPrefab(flashCardsSelectorDesktopPrefab).AsSingle().NonLazy();
		}

		private void InstallProfileModule() {
			Container.Bind<ProfileController>().FromComponentsInNewPrefab(profileDesktopPrefab).AsSingle().NonLazy();
		}

		private void InstallDevelopersModeModule() {
			// Like the warning module, the developers-mode prefab is created and injected now,
			// without a binding.
			Container.InstantiatePrefab(developersModeDesktopPrefab);
		}

		private void InstallDebriefing() {
			Container.Bind<DebriefingController>().FromComponentInNewPrefab(debriefingDesktopPrefab).AsSingle().NonLazy();
		}

		private void InstallManipulation() {
			// Both manipulation types come from components on one shared instance of the
			// manipulation prefab, created at startup.
			Container.Bind<ManipulationController, ManipulationReportGenerator>().FromComponentsInNewPrefab(manipulationDesktopPrefab).AsSingle().NonLazy();
		}

		private void InstallSceneLoader() {
			Container.Bind<ISceneLoader>().To<SceneLoader>().AsSingle();
		}
	}
}
