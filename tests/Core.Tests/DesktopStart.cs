using System;
using System.IO;
using PlayFab.Internal;
using UnityEngine;
using Zenject;

namespace Core.Tests
{
    // The desktop start in this process, as the host does Unity's part: the project context with the
    // desktop build's installers and the desktop scene's own objects, over a fresh data folder for the
    // Unity stand-in and the local backend.
    public sealed class DesktopStart : IDisposable
    {
        private static readonly Type[] Installers =
        {
            typeof(Core.DI.CorePrefabInstaller),
            typeof(CoreNonVr.DI.CoreNonVrPrefabInstaller),
            typeof(CoreDesktop.DI.CoreDesktopPrefabInstaller),
            typeof(Platform.DI.PlatformPrefabInstaller),
        };

        public DiContainer Container { get; }

        public DesktopStart()
        {
            var root = Directory.CreateTempSubdirectory("desktop-").FullName;
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", root);
            Environment.SetEnvironmentVariable(LocalBackend.DataFolderVariable, Path.Combine(root, "backend"));
            PlayerLoopRunner.InstallMainThreadContext();
            Container = ProjectContext.Install(Installers).Container;
            Host.DesktopScene.Open();
            PlayerLoopRunner.RunFrames(5);
        }

        public void Dispose() => ProjectContext.DestroyInstance();
    }
}
