/*
 * Registers the communication factories and shared providers in a Zenject container, and creates
 * the controller from the given prefab when the container starts.
 */
using Core.Communication;
using Core.Communication.Report;
using Zenject;
using UnityEngine;

namespace Core.Communication.Installer
{
    public static class CommunicationInstaller
    {
        public static void Install(DiContainer container, GameObject communicationPlatformPrefab)
        {
            container.BindFactory<CommunicationRuntimeData.Payload, CommunicationRuntimeData, CommunicationRuntimeData.Factory>();
            container.BindFactory<CommunicationModules.Payload, CommunicationModules, CommunicationModules.Factory>();

            container.BindFactory<ReportGenerationPayload, ReportModel, ReportModel.Factory>();
            container.BindFactory<CommunicationReportGenerator, CommunicationReportGenerator.Factory>();

            // Listing IDisposable beside the concrete type lets Zenject dispose this one shared
            // instance along with the container.
            container.Bind(typeof(CommunicationRuntimeDataProvider), typeof(System.IDisposable)).To<CommunicationRuntimeDataProvider>().AsSingle();
            container.Bind(typeof(CommunicationModulesProvider), typeof(System.IDisposable)).To<CommunicationModulesProvider>().AsSingle();
            // NonLazy spawns the prefab at startup instead of on first resolve; the controller
            // component is taken from that new object.
            container.Bind<CommunicationController>().FromComponentInNewPrefab(communicationPlatformPrefab).AsSingle().NonLazy();
        }
    }
}
