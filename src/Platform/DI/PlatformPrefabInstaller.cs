/*
 * Sets up the desktop build's dependency injection by recording the platform in session data and
 * then binding services from prefab references assigned in the Inspector. InstallBindings runs a
 * fixed sequence of install steps, and each step instantiates one prefab or type through the
 * Zenject container. Some bindings are NonLazy and are created during install, while others are
 * created only when first requested. The app update step depends on the runtime platform.
 */
using Core.Assets;
using Core.Common;
using Core.Diagnostic;
using Core.PlayerManager;
using Core.Settings;
using Modules.Type3.View;
using CoreDesktop.Settings;
using CoreNonVr.AppUpdateLink;
using Platform.Assets.Mouse;
using Platform.OpenWorld;
using Platform.PlayerManager.Peripheral;
using Platform.Type3;
using Zenject;
using UnityEngine;

namespace Platform.DI
{
    public class PlatformPrefabInstaller : MonoInstaller
    {
        /// <summary>
        /// Prefab references are assigned in the Inspector; each install method below instantiates
        /// one of them.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private GameObject settingsDesktopPrefab;

        [Header("AppUpdate")]
        [SerializeField] private GameObject appUpdateWinPrefab;

        [Header("PlayerManager")]
        [SerializeField] private PlayerManagerPeripheral playerManagerPeripheralPrefab;

        [Header("Assets")]
        [SerializeField] private AssetController assetControllerMousePrefab;

        [Header("Type3")]
        [SerializeField] private GameObject type3PeripheralPrefab;

        [Header("Diagnostic")]
        [SerializeField] private GameObject diagnosticMousePrefab;

        [Header("OpenWorld")]
        [SerializeField] private GameObject openWorldDesktopPrefab;

        public override void InstallBindings()
        {
            // This is set ahead of every binding below.
            SessionData.Set<string>(SessionData.Key.Platform, "desktop");

            InstallPlayerManager();
            InstallAppUpdateModule();
            InstallAssetRelatedStuff();
            InstallType3();
            InstallDiagnostic();
            InstallOpenWorld();
            InstallSettings();
        }

        private void InstallAppUpdateModule()
        {
					// Only macOS and Windows players get an update link; any other platform,
					// including the editor, falls through and installs nothing.
					switch (Application.platform)
				{
					case RuntimePlatform.OSXPlayer:
						// The instance is created with "Mac" as an extra constructor argument and
						// then bound, so every request for AppUpdateLink receives this same
						// object.
						var appUpdaterMacO = Container.Instantiate<AppUpdateLink>(new object[] { "Mac" });
                        Container.Bind<AppUpdateLink>().FromInstance(appUpdaterMacO).AsSingle();
                        break;
					case RuntimePlatform.WindowsPlayer:
						// On Windows the prefab is instantiated, but nothing from it is bound to
						// the container.
						Container.InstantiatePrefab(appUpdateWinPrefab);
						break;
				}
        }

        private void InstallPlayerManager()
        {
            // Without NonLazy, the prefab is instantiated only when IPlayerManager is first
            // resolved, and AsSingle makes every consumer share that instance.
            Container
                .Bind<IPlayerManager>()
                .FromComponentInNewPrefab(playerManagerPeripheralPrefab)
                .AsSingle();
        }

        private void InstallAssetRelatedStuff()
        {
            Container
                .Bind<AssetController>()
                .FromComponentInNewPrefab(assetControllerMousePrefab)
                .AsSingle();

            // The raycast manager is created right away on its own new game object and is not
            // bound here.
            Container.InstantiateComponentOnNewGameObject<AssetRaycastManagerMouse>();
        }

        private void InstallType3()
        {
            // The controller and its view come from one prefab instance; NonLazy creates it during
            // install, so the controller registers itself with the scenario selector.
            Container
                .Bind(typeof(Type3ControllerPeripheral), typeof(IType3View))
                .FromComponentsInNewPrefab(type3PeripheralPrefab)
                .AsSingle()
                .NonLazy();
        }

        private void InstallDiagnostic()
        {
            // NonLazy forces the diagnostic prefab to be created during install, even if nothing
            // requests DiagnosticController.
            Container
                .Bind<DiagnosticController>()
                .FromComponentInNewPrefab(diagnosticMousePrefab)
                .AsSingle()
                .NonLazy();
        }

        private void InstallOpenWorld()
        {
            Container
                .Bind<OpenWorldControllerPeripheral>()
                .FromComponentInNewPrefab(openWorldDesktopPrefab)
                .AsSingle()
                .NonLazy();
        }

        private void InstallSettings()
        {
            // Both types are resolved from components of one prefab instance, so the controller
            // and the desktop components live on the same object.
            Container
                .Bind(typeof(SettingsController), typeof(SettingsComponentsDesktop))
                .FromComponentsInNewPrefab(settingsDesktopPrefab)
                .AsSingle()
                .NonLazy();
        }
    }
}
