using System;
using System.IO;
using PlayFab.Internal;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Zenject;

namespace Core.Tests
{
    // The desktop start in this process, as the host does Unity's part: the project context with the
    // desktop build's installers and the desktop scene's own objects, over a fresh data folder for the
    // Unity stand-in and the local backend. With a backend, the backend stand-in serves the shipped title
    // data, books and catalog (prepare may change its data folder first), and the start runs until
    // ApplicationLoadedSignal. A start over the data folder of an earlier one (Root) is its restart. As the
    // host does, a scene load that finds the project context destroyed (the app's own restart) builds it
    // again. No location scene is shipped: scene puts in the objects that the test's location holds, each
    // time a scene loads.
    public sealed class DesktopStart : IDisposable
    {
        internal static readonly Type[] Installers =
        {
            typeof(Core.DI.CorePrefabInstaller),
            typeof(CoreNonVr.DI.CoreNonVrPrefabInstaller),
            typeof(CoreDesktop.DI.CoreDesktopPrefabInstaller),
            typeof(Platform.DI.PlatformPrefabInstaller),
        };

        public DiContainer Container { get; private set; }
        public BackendProcess Backend { get; }
        public string Root { get; }
        private readonly GameObject _scene;

        private readonly UnityAction<Scene, LoadSceneMode> _loaded;

        public DesktopStart(bool withBackend = false, Action<string> prepare = null, string root = null, Action scene = null)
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
            SceneManager.sceneLoaded += _loaded = (_, _) =>
            {
                if (!ProjectContext.HasInstance) Container = ProjectContext.Install(Installers).Container;
                scene?.Invoke();
            };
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
            SceneManager.sceneLoaded -= _loaded;
            ProjectContext.DestroyInstance();
            UnityEngine.Object.DestroyImmediate(_scene);
            Backend?.Dispose();
        }
    }
}
