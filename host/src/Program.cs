using System;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Host
{
    /// <summary>
    /// Does Unity's part for the desktop build: creates the project context with the desktop build's
    /// installers and runs the player loop, a frame every FrameDuration of real time, until the program
    /// quits (or for the number of frames given by --frames N).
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

        private static int Main(string[] args)
        {
            var frames = -1;
            var index = Array.IndexOf(args, "--frames");
            if (index >= 0 && index + 1 < args.Length) frames = int.Parse(args[index + 1]);

            PlayerLoopRunner.InstallMainThreadContext();
            ProjectContext.Install(DesktopInstallers);
            // The end of the start is told by a signal, which Unity's log doesn't show: the host logs it.
            Supyrb.Signals.Get<Core.Signals.ApplicationLoadedSignal>().AddListener(() => Debug.Log("[Host] Application loaded"));

            // A restart destroys the project context and loads a scene; Unity rebuilds the context then.
            SceneManager.sceneLoaded += (_, _) =>
            {
                if (!ProjectContext.HasInstance) ProjectContext.Install(DesktopInstallers);
            };

            for (var frame = 0; !PlayerLoopRunner.QuitRequested && (frames < 0 || frame < frames); frame++)
            {
                PlayerLoopRunner.RunFrame();
                if (frames < 0) Thread.Sleep(TimeSpan.FromSeconds(PlayerLoopRunner.FrameDuration));
            }

            ProjectContext.DestroyInstance();
            return 0;
        }
    }
}
