// Stands in for Zenject's ProjectContext: a plain stand-in written from this program's callers.
// A host starts the program's project context with ProjectContext.Install(typeof(SomeMonoInstaller), ...):
// a "ProjectContext" object (kept across scene loads) gets the installers as components and runs them.
// Destroying that object (or Application.Quit) disposes the context. Instance builds one from the last installer list when
// none exists, as Zenject does from its ProjectContext prefab.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public class ProjectContext : Context
    {
        private static ProjectContext _instance;
        private static Type[] _lastInstallerTypes = Type.EmptyTypes;

        public static bool HasInstance
        {
            get { return _instance != null; }
        }

        public static ProjectContext Instance
        {
            get
            {
                if (_instance == null) Install(_lastInstallerTypes);
                return _instance;
            }
        }

        // The stand-in's entry point: replaces any running project context with one built from these
        // installer types (MonoInstaller or Installer<...> types), run in the order given.
        public static ProjectContext Install(params Type[] installerTypes)
        {
            return Create(installerTypes, null);
        }

        // Same, with installers already created (their objects move under the project context).
        public static ProjectContext Install(IEnumerable<MonoInstaller> installers)
        {
            var list = installers.ToList();
            return Create(list.Select(i => i.GetType()).ToArray(), list);
        }

        public static void DestroyInstance()
        {
            if (_instance != null) DestroyImmediate(_instance.gameObject);
            _instance = null;
        }

        private static ProjectContext Create(Type[] installerTypes, List<MonoInstaller> installers)
        {
            DestroyInstance();
            _lastInstallerTypes = installerTypes.ToArray();
            var go = new GameObject("ProjectContext");
            go.SetActive(false);
            DontDestroyOnLoad(go);
            var context = go.AddComponent<ProjectContext>();
            _instance = context;
            try
            {
                if (installers == null)
                {
                    context.AddInstallers(installerTypes);
                }
                else
                {
                    foreach (var installer in installers.Where(i => i.transform.parent != go.transform && i.gameObject != go))
                    {
                        installer.transform.SetParent(go.transform, false);
                    }

                    context.Installers = installers;
                }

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
