#region

using System;
using Core.ArtificialIntelligence;
using Core.Assets;
using Core.Bluetooth.CodeBase.BleModules.BluetoothCommands;
using Core.Bluetooth.CodeBase.BleModules.BluetoothCommands.Controllers;
using Core.Books;
using Core.Bootstrap;
using Core.Common;
using Core.Communicator.Helpdesk;
using Core.DeepLinking;
using Core.Olympiad;
using Core.Light;
using Core.PostProcessing;
using Core.ScenarioSelector;
using Core.Selector;
using Core.Skin;
using Core.SpeechKit;
using Core.Statistics;
using Core.Timer;
using UnityEngine;
using Zenject;

#endregion


namespace Core.DI
{
    /// <summary>
    /// Installs the app-wide services and scene objects. Each helper either binds a type for later
    /// resolution or instantiates immediately. Immediate instantiation needs its dependencies
    /// already bound, so the order in InstallBindings matters.
    /// </summary>
    public class CorePrefabInstaller : MonoInstaller
    {
        #region Variables

        [SerializeField] private PostProcessController postProcessControllerPrefab;

        [Header("Bluetooth")] [SerializeField] private AndroidBluetoothController androidBluetoothPrefab;
        [SerializeField] private IosBluetoothController  iosBluetoothPrefab;
        [SerializeField] private WinBluetoothController  windowsBluetoothPrefab;
        [SerializeField] private MockBluetoothController mockBluetoothPrefab;

        [SerializeField] private ScenarioPreview scenarioPreviewPrefab;

        [Header("Helpdesk")] [SerializeField] private HelpdeskViewController helpdeskViewControllerPrefab;

        [Header("Announcements")] [SerializeField]
        private GameObject announcementsPrefab;

        [Header("Reskin")] [SerializeField] private ReskinManager reskinManagerPrefab;

        [Header("Livepalp")] [SerializeField] private Livepalp.LivePalpController livePalpControllerPrefab;

        #endregion


        #region Methods

        /// <summary>
        /// Helpers that call Container.Instantiate or InstantiatePrefab resolve their constructor
        /// and inject dependencies on the spot. Moving one above the binding of something it needs
        /// makes the install fail.
        /// </summary>
        public override void InstallBindings()
        {
            InstallMediaLoader();
            InstallMediaWarmupService();
            InstallCasePrefetcher();
            InstallMicrophoneService();
            InstallLanguage();

            InstallPostProcessController();
            InstallPlayfabTitleData();
            InstallConnectionController();
            InstallAppConfig();
            InstallPlayfabService();
            InstallSingleTextFileLoader();
            InstallStatisticsManager();
            InstallBookDatabase();
            InstallDatabaseSourceLoader();
            InstallDbRef();
            InstallCacheValidator();
            InstallActivationService();
            InstallLargeLanguageModelProvider();
            InstallLight();
            InstallAudioSource();
            InstallSpeaker();
            InstallTimeChecker();
            InstallAddressables();
            InstallPreviewDownloader();
            InstallAssetRegistry();
            InstallOlympiadSystem();
            InstallBluetooth();
            InstallScenarioPreviewFactory();
            InstallLivePalp();
            InstallReskinManager();

            InstallAnnouncements();
            InstallHelpdesk();

            InstallTimer();


            InstallBootstrap();
            InstallDeepLinkManager();
            InstallLocalSpeechProcessor();

            InstallDiagnosticMediaPreloader();
        }


        private void InstallLivePalp()
        {
            // FromComponentInNewPrefab instantiates the prefab on first resolve, not at install,
            // because there is no NonLazy here.
            Container.Bind<Livepalp.LivePalpController>()
                     .FromComponentInNewPrefab(livePalpControllerPrefab)
                     .AsSingle();
        }

        private void InstallMediaWarmupService()
        {
            // BindInterfacesAndSelfTo exposes every interface the service implements, plus the
            // class itself, on one instance. NonLazy builds it when the container starts, even if
            // nothing asks for it.
            Container.BindInterfacesAndSelfTo<Core.Books.V2.MediaWarmupService>()
                     .AsSingle()
                     .NonLazy();
        }

        private void InstallDiagnosticMediaPreloader()
        {
            Container.Bind<Core.Diagnostic.IDiagnosticMediaPreloader>().To<Core.Diagnostic.DefaultDiagnosticMediaPreloader>().AsSingle().NonLazy();
        }

        private void InstallSingleTextFileLoader()
        {
            Container.Bind<Core.Api.Files.Download.ISingleTextFileLoader>().To<Core.Api.Files.Download.DefaultSingleTextFileLoader>().AsSingle().NonLazy();
        }

        private void InstallMediaLoader()
        {
            Container.Bind<Core.Common.IMediaLoader>().To<Core.Common.DefaultMediaLoader>().AsSingle().NonLazy();
        }

        private void InstallCasePrefetcher()
        {
            // Listing IDisposable alongside the concrete type makes both contracts return the same
            // instance, so the prefetcher is disposed with the context.
            Container.Bind<Core.Prefetch.CasePrefetcher, IDisposable>()
                     .To<Core.Prefetch.CasePrefetcher>()
                     .AsSingle()
                     .NonLazy();
        }

        private void InstallMicrophoneService()
        {
            Container.Bind<Core.Microphone.IMicrophoneService, IDisposable>()
                     .To<Core.Microphone.UnityMicrophoneService>()
                     .AsSingle()
                     .NonLazy();
        }


        private void InstallLargeLanguageModelProvider()
        {
            // The instance is created here, during install, rather than on first resolve. It is
            // then shared under two contracts.
            var largeLanguageModelProvider = Container.Instantiate<LargeLanguageModelProvider>();

            Container.Bind<LargeLanguageModelProvider>()
                     .FromInstance(largeLanguageModelProvider)
                     .AsSingle();

            // AsCached lets this sit beside the other IDisposable bindings in this installer.
            // Zenject collects them all and disposes them when the context is destroyed.
            Container.Bind<IDisposable>()
                     .FromInstance(largeLanguageModelProvider)
                     .AsCached();
        }

        private void InstallLanguage()
        {
            // Created eagerly so the same Language object exists before anything that resolves it
            // later in this installer.
            var language = Container.Instantiate<Language>();

            Container.Bind<Language>()
                     .FromInstance(language)
                     .AsSingle();
        }

        private void InstallPostProcessController()
        {
            Container.Bind<PostProcessController>()
                     .FromComponentInNewPrefab(postProcessControllerPrefab)
                     .AsSingle();
        }

        private void InstallPlayfabTitleData()
        {
            // One NonLazy instance serves all three contracts. Its disposal is handled through the
            // IDisposable contract.
            Container.Bind<PF.TitleData.PlayfabTitleData, PF.TitleData.IS3ConfigProvider, IDisposable>()
                     .To<PF.TitleData.PlayfabTitleData>()
                     .AsSingle()
                     .NonLazy();
        }

        private void InstallConnectionController()
        {
            Container.Bind<Connection.ConnectionController, IDisposable>()
                     .To<Connection.ConnectionController>()
                     .AsSingle();
        }

        private void InstallAppConfig()
        {
            Container.Bind<AppConfig.AppConfig>()
                     .To<AppConfig.AppConfig>()
                     .AsSingle();
        }

        private void InstallPlayfabService()
        {
            // A single PlayfabService backs the API access and user name contracts. Without
            // NonLazy it is built on the first resolve of any of them.
            Container.Bind<PF.PlayfabService, IDisposable, Common.IApiAccessProvider, Common.IUserNameProvider>()
                     .To<PF.PlayfabService>()
                     .AsSingle();
        }

        private void InstallStatisticsManager()
        {
            Container.Bind<Statistics.StatisticsManager, Statistics.IStatisticsDataCollector>()
                     .To<Statistics.StatisticsManager>()
                     .AsSingle()
                     .NonLazy();
        }

        private void InstallBookDatabase()
        {
            Container.BindInterfacesAndSelfTo<Books.BookDatabase>().AsSingle().NonLazy();
        }

        private void InstallDatabaseSourceLoader()
        {
            Container.Bind<Books.V2.Source.IDbSourceLoaderRepository>()
                     .To<Books.V2.Source.DefaultDbSourceLoaderRepository>()
                     .AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<Books.V2.Source.DbSourceLoader>().AsSingle().NonLazy();
        }

        private void InstallDbRef()
        {
            var dbRef = Container.Instantiate<Books.V2.DbRef>();

            Container.Bind<Books.V2.DbRef>()
                     .FromInstance(dbRef)
                     .AsSingle();
        }

        private void InstallCacheValidator()
        {
            // Never bound under its own type, so nothing can inject CacheValidator. It lives only
            // as an IDisposable, which keeps it alive and disposed with the context.
            var cacheValidator = Container.Instantiate<CacheValidator>();
            Container.Bind<IDisposable>().FromInstance(cacheValidator).AsCached();
        }

        private void InstallActivationService()
        {
            Container.Bind<License.ActivationService, License.ICallarixPackProvider, IDisposable>()
                     .To<License.ActivationService>()
                     .AsSingle()
                     .NonLazy();
        }

        private void InstallLight()
        {
            // The result is discarded and not bound. The controller exists for its own side
            // effects and cannot be resolved elsewhere.
            Container.Instantiate<Light.LightController>();
        }

        private void InstallAudioSource()
        {
            // Creates a fresh GameObject holding one AudioSource, shared by everything that
            // injects AudioSource.
            Container.Bind<AudioSource>()
                     .FromNewComponentOnNewGameObject()
                     .AsSingle();
        }

        private void InstallSpeaker()
        {
            Container.Bind<Speaker>().To<Speaker>().AsSingle().NonLazy();
        }

        private void InstallTimeChecker()
        {
            Container.Bind<PF.TimeChecker>()
                     .FromNewComponentOnNewGameObject()
                     .AsSingle();
        }

        private void InstallAddressables()
        {
            // BindInterfacesTo omits the concrete type, so the initializer is reachable only
            // through its interfaces.
            Container.BindInterfacesTo<S3.DefaultAddressablesInitializer>().AsSingle().NonLazy();
        }

        private void InstallPreviewDownloader()
        {
            var previewDownloader = Container.Instantiate<Preview.PreviewDownloader>();

            Container.Bind<Preview.PreviewDownloader>()
                     .FromInstance(previewDownloader)
                     .AsSingle();
        }

        private void InstallAssetRegistry()
        {
            var assetRegistry = Container.Instantiate<AssetRegistry>();
            Container.Bind<AssetRegistry>()
                     .FromInstance(assetRegistry)
                     .AsSingle();
        }

        private void InstallOlympiadSystem()
        {
            var olympiadSystem = Container.Instantiate<OlympiadSystem>();

            Container.Bind<OlympiadSystem>()
                     .FromInstance(olympiadSystem)
                     .AsSingle();
        }

        private void InstallBluetooth()
        {
            // The bound contract is the interface, so consumers never depend on which prefab
            // supplied the component.
#if UNITY_EDITOR
            UnityEngine.Object bluetoothPrefab = mockBluetoothPrefab;
#elif UNITY_ANDROID
            UnityEngine.Object bluetoothPrefab = androidBluetoothPrefab;
#elif UNITY_IOS
            UnityEngine.Object bluetoothPrefab = iosBluetoothPrefab;
#else
            UnityEngine.Object bluetoothPrefab = windowsBluetoothPrefab;
#endif
            Container.Bind<IBluetoothCommandsController>()
                     .FromComponentInNewPrefab(bluetoothPrefab)
                     .AsSingle();
        }

        private void InstallScenarioPreviewFactory()
        {
            // Every Create call on the factory instantiates a new copy of the prefab. Unlike the
            // AsSingle bindings above, nothing here is shared.
            Container.BindFactory<ScenarioPreview, ScenarioPreview.Factory>()
                     .FromComponentInNewPrefab(scenarioPreviewPrefab);
        }

        private void InstallReskinManager()
        {
            // The prefab is instantiated and injected now, during install, not bound for
            // resolution. Its dependencies must be bound above this call.
            Container.InstantiatePrefab(reskinManagerPrefab);
        }

        private void InstallAnnouncements()
        {
            // Same as the reskin manager: created immediately and injected, with no binding, so
            // nothing resolves it by type.
            Container.InstantiatePrefab(announcementsPrefab);
        }

        private void InstallHelpdesk()
        {
            Container.InstantiatePrefab(helpdeskViewControllerPrefab);
        }

        private void InstallTimer()
        {
            Container.Bind<Timer.Timer>().To<Timer.Timer>().AsSingle().NonLazy();
        }

        private void InstallBootstrap()
        {
            // NonLazy guarantees the Bootstrap component is created at container start even though
            // nothing injects it. It is placed after the services it may resolve.
            Container.Bind<Bootstrap.Bootstrap>()
                     .FromNewComponentOnNewGameObject()
                     .AsSingle()
                     .NonLazy();
        }

        private void InstallDeepLinkManager()
        {
            // Not NonLazy, so the manager only exists once something resolves it or the
            // IDisposable list is built.
            Container.Bind<DeepLinkManager, IDisposable>()
                     .To<DeepLinkManager>()
                     .AsSingle();
        }

        private void InstallLocalSpeechProcessor()
        {
            Container.Bind<Api.Tts.ILocalSpeechProcessor>()
                     .To<Api.Tts.DefaultLocalSpeechProcessor>()
                     .AsSingle()
                     .NonLazy();
        }

        #endregion
    }
}
