// Stands in for Zenject's ProjectContext: a plain stand-in written from this program's callers.
// A host starts the program's project context with ProjectContext.Install(typeof(SomeMonoInstaller), ...):
// a "ProjectContext" object (kept across scene loads) gets the installers as components and runs them.
// Destroying that object (or Application.Quit) disposes the context.
using System;
using UnityEngine;

namespace Zenject
{
    public class ProjectContext : Context
    {
        private static ProjectContext _instance;

        public static bool HasInstance
        {
            get { return _instance != null; }
        }

        // The stand-in's entry point: replaces any running project context with one built from these
        // installer types (MonoInstaller or Installer<...> types), run in the order given.
        public static ProjectContext Install(params Type[] installerTypes)
        {
            DestroyInstance();
            var go = new GameObject("ProjectContext");
            go.SetActive(false);
            DontDestroyOnLoad(go);
            var context = go.AddComponent<ProjectContext>();
            _instance = context;
            try
            {
                context.AddInstallers(installerTypes);
                context.RunContext(new DiContainer(), go.transform);
            }
            catch
            {
                _instance = null;
                DestroyImmediate(go);
                throw;
            }
            return context;
        }

        public static void DestroyInstance()
        {
            if (_instance != null) DestroyImmediate(_instance.gameObject);
            _instance = null;
        }


        // As Zenject does on quit, the project's disposables run even though nothing destroys the object.
        private void OnApplicationQuit()
        {
            DisposeKernel();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (ReferenceEquals(_instance, this)) _instance = null;
        }
    }
}
