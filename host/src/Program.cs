using System;
using System.Linq;
using System.Threading;
using Core.Books.V2;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Host
{
    /// <summary>
    /// Does Unity's part for the desktop build (or, with --web, the web build): creates the project
    /// context with the build's installers and runs the player loop, a frame every FrameDuration of
    /// real time, until the program quits (or for the number of frames given by --frames N).
    /// </summary>
    internal static class Program
    {
        private static readonly Type[] DesktopInstallers =
        {
            typeof(Core.DI.CorePrefabInstaller),
            typeof(CoreNonVr.DI.CoreNonVrPrefabInstaller),
            typeof(CoreDesktop.DI.CoreDesktopPrefabInstaller),
            typeof(Platform.DI.PlatformPrefabInstaller),
        };

        // The web build's start: its own installer binds everything, alone.
        private static readonly Type[] WebInstallers = { typeof(Platform.Web.WebPrefabInstaller) };

        private static int Main(string[] args)
        {
            var frames = -1;
            var index = Array.IndexOf(args, "--frames");
            if (index >= 0 && index + 1 < args.Length) frames = int.Parse(args[index + 1]);
            var web = Array.IndexOf(args, "--web") >= 0;
            var installers = web ? WebInstallers : DesktopInstallers;
            if (web) Application.platform = RuntimePlatform.WebGLPlayer;

            // The web build reads the backend's address and session from its page's URL.
            var url = Array.IndexOf(args, "--url");
            if (url >= 0 && url + 1 < args.Length) Application.absoluteURL = args[url + 1];

            PlayerLoopRunner.InstallMainThreadContext();
            var context = ProjectContext.Install(installers);
            if (!web) DesktopScene.Open();
            // The end of the start is told by a signal, which Unity's log doesn't show: the host logs it.
            var loaded = Supyrb.Signals.Get<Core.Signals.ApplicationLoadedSignal>();
            loaded.AddListener(() => Debug.Log("[Host] Application loaded"));

            // In a web build the page launches a case once the app has loaded: --case <id> does that.
            var caseIndex = Array.IndexOf(args, "--case");
            if (web && caseIndex >= 0 && caseIndex + 1 < args.Length)
            {
                void LaunchCase()
                {
                    loaded.RemoveListener(LaunchCase);
                    Launch(context.Container, args[caseIndex + 1]);
                }

                loaded.AddListener(LaunchCase);
            }

            // A restart destroys the project context and loads a scene; Unity rebuilds the context then.
            SceneManager.sceneLoaded += (_, _) =>
            {
                if (!ProjectContext.HasInstance) context = ProjectContext.Install(installers);
            };

            for (var frame = 0; !PlayerLoopRunner.QuitRequested && (frames < 0 || frame < frames); frame++)
            {
                PlayerLoopRunner.RunFrame();
                if (frames < 0) Thread.Sleep(TimeSpan.FromSeconds(PlayerLoopRunner.FrameDuration));
            }

            ProjectContext.DestroyInstance();
            return 0;
        }

        // The page's launch of a case of the loaded books, through the web build's aggregator.
        private static void Launch(DiContainer container, string id)
        {
            var scenario = container.Resolve<DbRef>().ScenarioSelectorDataList.FirstOrDefault(s => s.id == id);
            if (scenario == null)
            {
                Debug.LogError($"[Host] No case {id} in the loaded books: nothing launched");
                return;
            }

            container.Resolve<Platform.Web.WebScenarioControllerAggregator>().Launch(scenario).Forget();
        }
    }
}
