/*
 * Binds the web build's services into a Zenject container, mapping each contract to a concrete
 * class or to a component on an Inspector-assigned prefab. Every Bind call here is AsSingle, so
 * one instance serves each injection of that contract. Bindings marked NonLazy are built when the
 * container starts, and the others on first resolve. Contracts bound together with IDisposable
 * share one instance, which Zenject also disposes with the context. The warning window, the menu
 * and the bootstrap are instantiated during installation instead of being bound.
 */
using System;
using Core.Api.Files.Download;
using Core.Api.Tts;
using Core.Assets;
using Core.Blackout;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.CorrectnessIndicator;
using Core.PF.TitleData;
using Core.PlayerManager;
using Core.Abcde;
using Core.AppConfig;
using Core.ArtificialIntelligence;
using Core.Debriefing;
using Core.Diagnostic;
using Core.DownloadConfirmer;
using Core.License;
using Core.Livepalp;
using Core.Loading;
using Core.Microphone;
using Core.Miscellaneous;
using Core.MainMenu;
using Core.PostProcessing;
using Core.Prefetch;
using Core.ReportViewer;
using Core.Warning;
using Core.S3;
using Core.SceneLoader;
using Core.ScenarioSelector;
using Core.Signals;
using Core.SpeechKit;
using Core.SpeechRecognition;
using Core.Statistics;
using CoreNonVr.Blackout;
using CoreNonVr.CorrectnessIndicator;
using Platform.PlayerManager.Peripheral;
using UnityEngine;
using Zenject;

namespace Platform.Web
{
	public class WebPrefabInstaller : MonoInstaller
	{
		/// <summary>
		/// Each prefab field is set in the Inspector and is used by exactly one binding or
		/// instantiation below.
		/// </summary>
		[Header("AppControls")]
		[SerializeField]
		private AppControlsWeb appControlsWebPrefab;

		[Header("MicrophoneService")]
		[SerializeField]
		private GameObject microphoneServicePrefab;

		[Header("MainMenu")]
		[SerializeField]
		private GameObject mainMenuPrefab;

		[Header("Warning")]
		[SerializeField]
		private WarningController warningDesktopPrefab;

		[Header("Loading")]
		[SerializeField]
		private GameObject loadingDesktopPrefab;

		[Header("PostProcess")]
		[SerializeField]
		private PostProcessController postProcessControllerPrefab;

		[Header("ReportController")]
		[SerializeField]
		private ReportController reportControllerNvPrefab;

		[Header("Blackout")]
		[SerializeField]
		private BlackoutController blackoutPrefab;

		[Header("CorrectnessIndicator")]
		[SerializeField]
		private CorrectnessIndicatorController correctnessIndicatorPrefab;

		[Header("PlayerManager")]
		[SerializeField]
		private PlayerManagerPeripheral playerManagerPeripheralPrefab;

		[Header("Debriefing")]
		[SerializeField]
		private DebriefingController debriefingDesktopPrefab;

		[Header("Diagnostic")]
		[SerializeField]
		private GameObject diagnosticMousePrefab;

		[Header("Abcde")]
		[SerializeField]
		private GameObject abcdePrefab;

		[Header("Livepalp")]
		[SerializeField]
		private LivePalpController livePalpControllerPrefab;

		/// <summary>
		/// Binds every service of the web build. The menu, the warning window and the bootstrap are
		/// created on the spot, so they come last, after everything they inject is bound.
		/// </summary>
		public override void InstallBindings()
		{
			// NonLazy objects are not created at these calls but after all installers have run, so
			// the order of this list does not set their creation order.
			InstallApiAccessProvider();
			InstallUserNameProvider();
			InstallLanguage();
			InstallAppConfig();
			InstallS3ConfigProvider();
			InstallPlayfabTitleData();
			InstallMediaLoader();
			InstallMediaWarmupService();
			InstallLocalSpeechProcessor();
			InstallSingleTextFileLoader();
			InstallMicrophoneService();
			InstallAudioSource();
			InstallSpeaker();
			InstallDbRef();
			InstallAddressables();
			InstallSceneLoader();
			InstallCasePrefetcher();
			InstallCallarixPackProvider();
			InstallLargeLanguageModelProvider();
			InstallSpeechRecognition();
			InstallStatisticsManager();
			InstallFileOpener();
			InstallLoadingModule();
			InstallDownloadConfirmerModule();
			InstallPostProcessController();
			InstallBlackoutModule();
			InstallCorrectnessIndicatorModule();
			InstallPlayerManager();
			InstallReportViewer();
			InstallDebriefing();
			InstallAssetRegistry();
			InstallDiagnosticMediaPreloader();
			InstallScenarioControllerAggregator();
			InstallLivePalp();
			InstallDiagnostic();
			InstallAbcde();
			InstallAppControls();

			InstallWarningModule();
			InstallMainMenuModule();
			InstallBootstrap();
		}

		private void InstallLocalSpeechProcessor()
		{
			// NonLazy makes the container build this processor at startup even if nothing injects
			// it.
			Container
				.Bind<ILocalSpeechProcessor>()
				.To<EmbeddedLocalSpeechProcessor>()
				.AsSingle()
				.NonLazy();
		}

		private void InstallSingleTextFileLoader()
		{
			Container
				.Bind<ISingleTextFileLoader>()
				.To<EmbededSingleTextFileLoader>()
				.AsSingle();
		}

		private void InstallMicrophoneService()
		{
			// The prefab is instantiated once, on first resolve, and its WebMicrophoneService
			// component is what IMicrophoneService resolves to.
			Container
				.Bind<IMicrophoneService>()
				.To<WebMicrophoneService>()
				.FromComponentInNewPrefab(microphoneServicePrefab)
				.AsSingle();
		}

		private void InstallMediaLoader()
		{
			Container
				.Bind<IMediaLoader>()
				.To<EmbeddedMediaLoader>()
				.AsSingle()
				.NonLazy();
		}

		private void InstallMediaWarmupService()
		{
			// Binds the class and every interface it implements to one instance, so any Zenject
			// lifecycle interface among them, such as IInitializable, is called on that instance.
			Container.BindInterfacesAndSelfTo<MediaWarmupService>().AsSingle().NonLazy();
		}

		/// <summary>
		/// Instantiating the prefab only creates the menu and binds nothing; its components are injected
		/// at creation and are not resolvable from the container.
		/// </summary>
		private void InstallMainMenuModule()
		{
			Container.InstantiatePrefabForComponent<WebMainMenuViewController>(mainMenuPrefab);
		}

		private void InstallWarningModule()
		{
			// Creates and injects one copy of the warning prefab; nothing is bound, so no other
			// object can have it injected.
			Container.InstantiatePrefab(warningDesktopPrefab);
		}

		private void InstallLanguage()
		{
			// Binding a class to itself as a single gives one shared Language instance, created at
			// startup.
			Container
				.Bind<Language>()
				.To<Language>()
				.AsSingle()
				.NonLazy();
		}

		private void InstallApiAccessProvider()
		{
			Container
				.Bind<IApiAccessProvider>()
				.To<WebApiAccessProvider>()
				.AsSingle()
				.NonLazy();
		}

		private void InstallSpeechRecognition()
		{
			Container
				.Bind<ISpeechRecognizerProvider>()
				.To<WebSpeechRecognizerProvider>()
				.AsSingle()
				.NonLazy();
		}

		private void InstallAudioSource()
		{
			// Creates a new empty GameObject with one AudioSource on first resolve; every class
			// that injects AudioSource gets that same component.
			Container
				.Bind<AudioSource>()
				.FromNewComponentOnNewGameObject()
				.AsSingle();
		}

		private void InstallSpeaker()
		{
			Container
				.Bind<Speaker>()
				.To<Speaker>()
				.AsSingle()
				.NonLazy();
		}

		private void InstallS3ConfigProvider()
		{
			Container.Bind<IS3ConfigProvider>().To<WebS3ConfigProvider>().AsSingle().NonLazy();
		}

		/// <summary>
		/// The web build's config comes with it (above); the title data is bound for the app
		/// controls' manual links, which stay unset here.
		/// </summary>
		private void InstallPlayfabTitleData()
		{
			Container.Bind<PlayfabTitleData>().AsSingle();
		}

		private void InstallDbRef()
		{
			// The loader repository, the loader and DbRef are all singles built at startup; the
			// loader is also bound to each interface it implements.
			Container.Bind<IDbSourceLoaderRepository>().To<EmbeddedDbSourceLoaderRepository>().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<DbSourceLoader>().AsSingle().NonLazy();
			Container.Bind<DbRef>().To<DbRef>().AsSingle().NonLazy();
		}

		private void InstallAppConfig()
		{
			// Without NonLazy, AppConfig is constructed only when something first asks for it.
			Container.Bind<AppConfig>().To<AppConfig>().AsSingle();
		}

		private void InstallLoadingModule()
		{
			// No To<> is given, so the ILoading resolved is the component on the new prefab
			// instance that implements ILoading.
			Container.Bind<ILoading>().FromComponentInNewPrefab(loadingDesktopPrefab).AsSingle();
		}

		private void InstallDownloadConfirmerModule()
		{
			Container.Bind<IDownloadConfirmer>().To<AlwaysAllowDownloadConfirmer>().AsSingle();
		}

		private void InstallAddressables()
		{
			// One instance serves both contracts, so resolving IAddressablesInitializer and
			// disposing the context reach the same object; the pack provider, the language-model
			// provider, the asset registry and the case prefetcher follow the same pattern.
			Container.Bind<IAddressablesInitializer, IDisposable>()
				.To<EmbeddedAddressablesInitializer>()
				.AsSingle()
				.NonLazy();
		}

		private void InstallDiagnosticMediaPreloader()
		{
			Container
				.Bind<IDiagnosticMediaPreloader>()
				.To<SkipDiagnosticMediaPreloader>()
				.AsSingle()
				.NonLazy();
		}

		private void InstallPostProcessController()
		{
			Container.Bind<PostProcessController>().FromComponentInNewPrefab(postProcessControllerPrefab).AsSingle();
		}

		private void InstallSceneLoader()
		{
			Container.Bind<ISceneLoader>().To<SceneLoader>().AsSingle();
		}

		private void InstallCallarixPackProvider()
		{
			Container.Bind<ICallarixPackProvider, IDisposable>().To<WebCallarixPackProvider>().AsSingle().NonLazy();
		}

		private void InstallLargeLanguageModelProvider()
		{
			Container.Bind<LargeLanguageModelProvider, IDisposable>().To<LargeLanguageModelProvider>().AsSingle().NonLazy();
		}

		private void InstallStatisticsManager()
		{
			Container
				.Bind<IStatisticsDataCollector>()
				.To<WebStatisticsDataCollector>()
				.AsSingle()
				.NonLazy();
		}

		private void InstallFileOpener()
		{
			Container.Bind<IFileOpener>()
				.To<FileOpenerDefault>()
				.AsSingle()
				.NonLazy();
		}

		private void InstallReportViewer()
		{
			// Created from the prefab on first resolve, unlike the blackout and
			// correctness-indicator prefabs below, which are NonLazy and exist from startup.
			Container.Bind<ReportController>().FromComponentInNewPrefab(reportControllerNvPrefab).AsSingle();
		}

		private void InstallBlackoutModule()
		{
			Container.Bind<IBlackout>().FromComponentInNewPrefab(blackoutPrefab).AsSingle().NonLazy();
		}

		private void InstallCorrectnessIndicatorModule()
		{
			Container.Bind<ICorrectnessIndicator>().FromComponentInNewPrefab(correctnessIndicatorPrefab).AsSingle()
				.NonLazy();
		}

		private void InstallUserNameProvider()
		{
			Container.Bind<IUserNameProvider>().To<WebUserNameProvider>().AsSingle().NonLazy();
		}

		private void InstallPlayerManager()
		{
			Container.Bind<IPlayerManager>().FromComponentInNewPrefab(playerManagerPeripheralPrefab).AsSingle();
		}

		void InstallScenarioControllerAggregator()
		{
			// Both the concrete type and the interface resolve to the same single instance.
			Container.Bind<WebScenarioControllerAggregator, IScenarioControllerAggregator>()
				.To<WebScenarioControllerAggregator>()
				.AsSingle()
				.NonLazy();
		}

		void InstallDebriefing()
		{
			Container.Bind<DebriefingController>().FromComponentInNewPrefab(debriefingDesktopPrefab).AsSingle();
		}

		void InstallAssetRegistry() =>
			Container.Bind<AssetRegistry, IDisposable>()
				.To<AssetRegistry>()
				.AsSingle()
				.NonLazy();

		private void InstallLivePalp()
		{
			Container.Bind<LivePalpController>().FromComponentInNewPrefab(livePalpControllerPrefab).AsSingle();
		}

		private void InstallDiagnostic()
		{
			// Diagnostic and Abcde use plain GameObject prefabs, so the component of the bound
			// class found on the new instance is what gets bound; both are built at startup.
			Container.Bind<DiagnosticController>().FromComponentInNewPrefab(diagnosticMousePrefab).AsSingle().NonLazy();
		}

		private void InstallAbcde()
		{
			Container.Bind<AbcdeController>().FromComponentInNewPrefab(abcdePrefab).AsSingle().NonLazy();
		}

		private void InstallBootstrap()
		{
			// Builds a new GameObject carrying WebBootstrap and injects it at once; the component
			// is not bound, so nothing can inject it.
			Container.InstantiateComponentOnNewGameObject<WebBootstrap>();
		}

		private void InstallCasePrefetcher() =>
			Container.Bind<CasePrefetcher, IDisposable>()
				.To<CasePrefetcher>()
				.AsSingle()
				.NonLazy();

		/// <summary>
		/// NonLazy, so this prefab is instantiated at container start even if nothing injects
		/// AppControlsWeb.
		/// </summary>
		void InstallAppControls() =>
			Container.Bind<AppControlsWeb>()
				.FromComponentInNewPrefab(appControlsWebPrefab)
				.AsSingle()
				.NonLazy();
	}
}
