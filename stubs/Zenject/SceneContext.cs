// Stands in for Zenject's SceneContext: a plain stand-in written from this program's callers.
// Its container is a child of the project context's; SceneContext.Install(typeof(SomeInstaller), ...)
// creates and runs one (Run runs a SceneContext that was set up by hand).
using System;
using UnityEngine;

namespace Zenject
{
    public class SceneContext : Context
    {
        public static SceneContext Install(params Type[] installerTypes)
        {
            var go = new GameObject("SceneContext");
            go.SetActive(false);
            var context = go.AddComponent<SceneContext>();
            context.AddInstallers(installerTypes);
            context.Run();
            return context;
        }

        public void Run()
        {
            RunContext(ProjectContext.Instance.Container.CreateSubContainer(), null);
        }
    }
}
