// Stands in for Zenject's Context base class: a plain stand-in written from this program's callers.
// Running a context: inject and run its installers, inject the behaviours already under its object,
// build the NonLazy bindings, activate the object (Awake after injection), then call Initialize.
// No prefab asset exists here, so the objects the installers reference as prefabs (the blank
// placeholders the Unity stand-in gives their fields) are switched off and treated as prefab assets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ModestTree;
using UnityEngine;

namespace Zenject
{
    public abstract class Context : MonoBehaviour
    {
        private readonly List<MonoInstaller> _monoInstallers = new List<MonoInstaller>();
        private readonly List<Type> _installerTypes = new List<Type>();
        private readonly List<GameObject> _prefabAssets = new List<GameObject>();
        private Kernel _kernel;

        public DiContainer Container { get; private set; }

        public bool Initialized { get; private set; }

        // MonoInstaller types become components of this context's object; other installer types are
        // created through the container when the context runs.
        public void AddInstallers(IEnumerable<Type> installerTypes)
        {
            foreach (var type in installerTypes)
            {
                if (typeof(MonoInstaller).IsAssignableFrom(type)) _monoInstallers.Add((MonoInstaller)gameObject.AddComponent(type));
                else if (typeof(InstallerBase).IsAssignableFrom(type)) _installerTypes.Add(type);
                else throw new ZenjectException("'" + type.PrettyName() + "' is not an installer (a MonoInstaller or an Installer<...>).");
            }
        }

        protected void RunContext(DiContainer container, Transform defaultParent)
        {
            if (Initialized) throw new ZenjectException(GetType().Name + " '" + name + "' has already run.");
            Initialized = true;
            Container = container;
            container.DefaultParent = defaultParent;
            gameObject.Injector = container.InjectAdded;
            container.Bind(typeof(Context), GetType()).FromInstance(this);

            foreach (var installer in _monoInstallers) MarkPrefabAssets(installer);
            foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!(behaviour is Context) && !UnderPrefabAsset(behaviour.transform)) container.QueueForInject(behaviour);
            }

            foreach (var installer in _monoInstallers.Where(i => i != null && i.IsEnabled))
            {
                if (!DiContainer.IsInjected(installer)) container.Inject(installer);
                installer.InstallBindings();
            }

            foreach (var type in _installerTypes) ((InstallerBase)container.Instantiate(type)).InstallBindings();

            container.ResolveRoots();
            _kernel = new Kernel(container);
            if (!gameObject.activeSelf) gameObject.SetActive(true);
            _kernel.Start();
        }

        protected virtual void OnDestroy()
        {
            DisposeKernel();
        }

        // Calls Dispose on the context's IDisposable/ILateDisposable bindings and stops the ticking.
        protected void DisposeKernel()
        {
            _kernel?.Dispose();
            _kernel = null;
        }

        private void MarkPrefabAssets(MonoInstaller installer)
        {
            for (var type = installer.GetType(); type != null && type != typeof(MonoInstaller); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true)) continue;
                    var value = field.GetValue(installer);
                    var prefab = value as GameObject;
                    if (prefab == null && value is Component component && component != null) prefab = component.gameObject;
                    if (prefab == null || prefab == gameObject || transform.IsChildOf(prefab.transform)) continue;
                    prefab.SetActive(false);
                    _prefabAssets.Add(prefab);
                }
            }
        }

        private bool UnderPrefabAsset(Transform target)
        {
            for (var t = target; t != null; t = t.parent)
            {
                if (_prefabAssets.Contains(t.gameObject)) return true;
            }

            return false;
        }
    }
}
