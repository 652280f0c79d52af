using System;
using System.IO;
using PlayFab.Internal;
using UnityEngine;
using Zenject;

namespace Core.Tests
{
    // The desktop start in this process, as the host does Unity's part: the project context with the
    // desktop build's installers and the desktop scene's own objects, over a fresh data folder for the
    // Unity stand-in and the local backend. With a backend, the backend stand-in serves the shipped title
    // data, books and catalog (prepare may change its data folder first), and the start runs until
    // ApplicationLoadedSignal. A start over the data folder of an earlier one (Root) is its restart.
    public sealed class DesktopStart : IDisposable
    {
        internal static readonly Type[] Installers =
        {
            typeof(Core.DI.CorePrefabInstaller),
            typeof(CoreNonVr.DI.CoreNonVrPrefabInstaller),
            typeof(CoreDesktop.DI.CoreDesktopPrefabInstaller),
            typeof(Platform.DI.PlatformPrefabInstaller),
        };

        public DiContainer Container { get; }
        public BackendProcess Backend { get; }
        public string Root { get; }
        private readonly GameObject _scene;

        public DesktopStart(bool withBackend = false, Action<string> prepare = null, string root = null)
        {
            Root = root ??= Directory.CreateTempSubdirectory("desktop-").FullName;
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", root);
            Environment.SetEnvironmentVariable(LocalBackend.DataFolderVariable, Path.Combine(root, "backend"));
            PlayerLoopRunner.InstallMainThreadContext();
            if (withBackend)
            {
                Backend = new BackendProcess(Path.Combine(root, "backend"));
                try
                {
                    prepare?.Invoke(Backend.Data);
                }
                catch
                {
                    Backend.Dispose();
                    throw;
                }
            }

            var loaded = false;
            void Loaded() => loaded = true;
            var signal = Supyrb.Signals.Get<Core.Signals.ApplicationLoadedSignal>();
            signal.AddListener(Loaded);
            try
            {
                Container = ProjectContext.Install(Installers).Container;
                _scene = Host.DesktopScene.Open();
                PlayerLoopRunner.RunFrames(5);
                if (withBackend && !PlayerLoop.RunUntil(() => loaded))
                    throw new InvalidOperationException("The desktop start did not reach ApplicationLoadedSignal");
            }
            catch
            {
                Dispose();
                throw;
            }
            finally
            {
                signal.RemoveListener(Loaded);
            }
        }

        public void Dispose()
        {
            ProjectContext.DestroyInstance();
            UnityEngine.Object.DestroyImmediate(_scene);
            Backend?.Dispose();
        }
    }
}
