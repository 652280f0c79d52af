/*
 * Registers the prefab-backed services for the non-VR scene with the Zenject container, using
 * prefab references assigned in the inspector. InstallBindings runs one installer method per
 * module in a fixed order. Most modules bind a single component taken from a new prefab instance,
 * and NonLazy ones are created when the container starts even if nothing injects them. The FPS,
 * console and main-menu prefabs are instantiated straight away and never bound. Communication
 * setup is handed to CommunicationInstaller.
 */
using System;
using Core.Abcde;
using Core.Blackout;
using Core.Bluetooth.CodeBase.BleModules;
using Core.Books.V2;
using Core.Communication.Installer;
using Core.CorrectnessIndicator;
using Core.FPS;
using Core.Physiology;
using Core.ReportViewer;
using CoreNonVr.RensaVo;
using CoreNonVr.FlashCards;
using CoreNonVr.OlympiadSelector;
using UnityEngine;
using Zenject;

namespace CoreNonVr.DI
{
    public class CoreNonVrPrefabInstaller : MonoInstaller
    {
        /// <summary>
        /// Each prefab field below must be set in the inspector, because the installer methods pass
        /// them on unchecked.
        /// </summary>
        [Header("Bluetooth")] [SerializeField] private BleController bleControllerPrefab;
        [Header("FPS")] [SerializeField] private FPSController fpsPrefab;
        [Header("Console")] [SerializeField] private GameObject consolePrefab;
        [Header("Blackout")] [SerializeField] private GameObject blackoutPrefab;

        [Header("CorrectnessIndicator")] [SerializeField]
        private GameObject correctnessIndicatorPrefab;

        [Header("CommunicationInstaller")] [SerializeField]
        private GameObject communicationPrefab;

        [Header("Library (DCourse)")] [SerializeField]
        private DCourseLibraryPreview libraryPreviewPrefab;

        [Header("FlashCards")] [SerializeField]
        private FlashCardsController flashCardsControllerPrefab;

        [Header("ReportController")] [SerializeField]
        private ReportController reportControllerNvPrefab;

        [Header("Abcde")] [SerializeField] private GameObject abcdePrefab;
        [Header("Physiology")] [SerializeField] private GameObject physiologyPrefab;
        [Header("OlympiadSelector")] [SerializeField] private GameObject olympiadSelector;

        [Header("MainMenu")] [SerializeField] private GameObject mainMenuPrefab;

        /// <summary>
        /// Only the direct instantiations happen at their place in this sequence; bound services
        /// are built later, on first resolve or at container start for NonLazy bindings.
        /// </summary>
        public override void InstallBindings()
        {
            InstallBluetooth();
            InstallFPSModule();
            InstallConsoleModule();
            InstallBlackoutModule();
            InstallCorrectnessIndicatorModule();
            InstallCommunication();
            InstallLibraryPreviewFactory();
            InstallFlashCards();
            InstallReportViewer();
            InstallAbcde();
            InstallPhysiology();
            InstallOlympiadViewController();
            InstallMainMenuModule();
        }

        private void InstallBluetooth()
        {
            // AsSingle means one prefab instance is created, on the first resolve of
            // IBleController, and every consumer shares its component.
            Container.Bind<IBleController>().FromComponentInNewPrefab(bleControllerPrefab).AsSingle();
        }

        private void InstallFPSModule()
        {
            // The instance is not bound, so no class can receive FPSController by injection from
            // this container.
            Container.InstantiatePrefab(fpsPrefab);
        }

        private void InstallConsoleModule()
        {
            Container.InstantiatePrefab(consolePrefab);
        }

        private void InstallBlackoutModule()
        {
            Container.Bind<IBlackout>().FromComponentInNewPrefab(blackoutPrefab).AsSingle();
        }

        private void InstallCorrectnessIndicatorModule()
        {
            Container.Bind<ICorrectnessIndicator>().FromComponentInNewPrefab(correctnessIndicatorPrefab).AsSingle();
        }

        private void InstallCommunication()
        {
            CommunicationInstaller.Install(Container, communicationPrefab);
        }

        private void InstallLibraryPreviewFactory()
        {
            // Without AsSingle, each Create call on the factory spawns a fresh prefab instance.
            Container.BindFactory<DCourseLibraryPreview, DCourseLibraryPreview.Factory>()
                .FromComponentInNewPrefab(libraryPreviewPrefab);
        }

        private void InstallFlashCards()
        {
            // Binding FlashCardsRef also as IDisposable lets Zenject call Dispose on it when the
            // container is torn down. NonLazy creates it at startup.
            Container.Bind(typeof(FlashCardsRef), typeof(IDisposable)).To<FlashCardsRef>().AsSingle().NonLazy();
            // This binding is lazy, so the controller prefab appears only when something first
            // resolves FlashCardsController.
            Container.Bind<FlashCardsController>().FromComponentInNewPrefab(flashCardsControllerPrefab).AsSingle();
        }

        private void InstallReportViewer()
        {
            Container.Bind<ReportController>().FromComponentInNewPrefab(reportControllerNvPrefab).AsSingle().NonLazy();
        }

        private void InstallAbcde()
        {
            Container.Bind<AbcdeController>().FromComponentInNewPrefab(abcdePrefab).AsSingle().NonLazy();
        }

        private void InstallPhysiology()
        {
            Container.Bind<PhysiologyController>().FromComponentInNewPrefab(physiologyPrefab).AsSingle().NonLazy();
        }

        private void InstallOlympiadViewController() =>
            Container.Bind<OlympiadViewController>().FromComponentInNewPrefab(olympiadSelector).AsSingle().NonLazy();

        private void InstallMainMenuModule() =>
            Container.InstantiatePrefabForComponent<Core.MainMenu.MainMenuView>(mainMenuPrefab);
    }
}
