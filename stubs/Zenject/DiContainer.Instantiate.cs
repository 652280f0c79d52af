// Stands in for Zenject's DiContainer (creation and injection part): a plain stand-in written from this
// program's callers. Objects get constructor injection (the [Inject] constructor or the public one with
// the most parameters), then their [Inject] fields/properties/methods; extra arguments are matched by type
// first. Prefabs are cloned inactive, injected, then activated, so Awake runs after injection. No prefab
// asset exists here: a null prefab becomes a blank new GameObject, and a clone lacking the requested
// component gets one added (an interface takes its only concrete component implementation).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using ModestTree;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public partial class DiContainer
    {
        private static readonly ConditionalWeakTable<object, object> Injected = new ConditionalWeakTable<object, object>();
        private static readonly Dictionary<Type, Type> ComponentImplementations = new Dictionary<Type, Type>();

        internal static bool IsInjected(object obj)
        {
            return Injected.TryGetValue(obj, out _);
        }

        // ---- Plain objects ----

        public T Instantiate<T>()
        {
            return (T)Instantiate(typeof(T));
        }

        public T Instantiate<T>(IEnumerable<object> extraArgs)
        {
            return (T)Instantiate(typeof(T), extraArgs);
        }

        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs = null)
        {
            // Zenject's Instantiate rejects UnityEngine.Object types; this stub instead puts a
            // Component type on a new GameObject.
            if (typeof(Component).IsAssignableFrom(concreteType))
            {
                return InstantiateComponentOnNewGameObjectCore(concreteType, null, null, TypeValuePair.FromObjects(extraArgs), null);
            }

            return InstantiateCore(concreteType, TypeValuePair.FromObjects(extraArgs), null);
        }

        private object InstantiateCore(Type type, List<TypeValuePair> args, Action<object> constructed)
        {
            if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                throw new ZenjectException("Cannot instantiate '" + type.PrettyName() + "': it is abstract, an interface or an open generic. Bind it To<SomeConcreteType>().");
            }

            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ZenjectException("Cannot create '" + type.PrettyName() + "' with a constructor: it is a UnityEngine.Object.");
            }

            var info = TypeAnalyzer.Get(type);
            object obj;
            if (info.Constructor == null)
            {
                obj = Activator.CreateInstance(type);
            }
            else
            {
                var parameters = info.Constructor.GetParameters();
                var values = new object[parameters.Length];
                for (var i = 0; i < parameters.Length; i++) values[i] = ResolveParameter(parameters[i], type, null, args);
                try
                {
                    obj = info.Constructor.Invoke(values);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }

            constructed?.Invoke(obj);
            InjectCore(obj, args);
            return obj;
        }

        // ---- Injection into existing objects ----

        public void Inject(object injectable)
        {
            Inject(injectable, null);
        }

        public void Inject(object injectable, IEnumerable<object> extraArgs)
        {
            InjectCore(injectable, TypeValuePair.FromObjects(extraArgs));
        }

        // Injected when the container starts (ResolveRoots), or at once if it has started already.
        public void QueueForInject(object instance)
        {
            if (instance == null || instance is string || instance.GetType().IsValueType) return;
            if (_rootsResolved)
            {
                if (!IsInjected(instance)) Inject(instance);
            }
            else
            {
                _injectQueue.Add(instance);
            }
        }

        private void InjectIfPending(object instance)
        {
            var index = _injectQueue.FindIndex(o => ReferenceEquals(o, instance));
            if (index < 0) return;
            _injectQueue.RemoveAt(index);
            if (!IsInjected(instance)) Inject(instance);
        }

        internal void InjectCore(object target, List<TypeValuePair> args)
        {
            args ??= new List<TypeValuePair>();
            var type = target.GetType();
            var info = TypeAnalyzer.Get(type);
            Injected.AddOrUpdate(target, null);
            foreach (var member in info.Members)
            {
                var value = ResolveMember(member.Type, member.Id, member.Optional, member.Name, target, type, args, out var found);
                if (found) member.Setter(target, value);
            }

            foreach (var method in info.Methods)
            {
                var parameters = method.GetParameters();
                var values = parameters.Select(p => ResolveParameter(p, type, target, args)).ToArray();
                Invoke(method, target, values);
            }
        }

        private void InjectGameObjectCore(GameObject gameObject, Type argsTarget, List<TypeValuePair> args)
        {
            var argsUsed = false;
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!argsUsed && argsTarget != null && argsTarget.IsInstanceOfType(behaviour))
                {
                    argsUsed = true;
                    InjectCore(behaviour, args);
                }
                else
                {
                    InjectCore(behaviour, null);
                }
            }
        }

        private object ResolveParameter(ParameterInfo parameter, Type objectType, object target, List<TypeValuePair> args)
        {
            var attr = TypeAnalyzer.GetInjectAttribute(parameter);
            var optional = (attr?.Optional ?? false) || parameter.HasDefaultValue;
            var value = ResolveMember(parameter.ParameterType, attr?.Id, optional, parameter.Name, target, objectType, args, out var found);
            if (found) return value;
            if (parameter.HasDefaultValue && !(parameter.DefaultValue is DBNull)) return parameter.DefaultValue;
            return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
        }

        private object ResolveMember(Type memberType, object id, bool optional, string name, object target, Type objectType,
                                     List<TypeValuePair> args, out bool found)
        {
            if (id == null)
            {
                var index = args.FindIndex(a => a.Type.DerivesFromOrEqual(memberType));
                if (index >= 0)
                {
                    var arg = args[index];
                    args.RemoveAt(index);
                    found = true;
                    return arg.Value;
                }
            }

            var ctx = new InjectContext(this, memberType, id, optional) { MemberName = name, ObjectType = objectType, ObjectInstance = target };
            found = TryResolveCore(ctx, out var result);
            if (!found && !optional) throw new ZenjectException(MissingMessage(ctx));
            return result;
        }

        private static object Invoke(MethodInfo method, object target, object[] values)
        {
            try
            {
                return method.Invoke(target, values);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            return (T)InstantiateComponent(typeof(T), gameObject);
        }

        public Component InstantiateComponent(Type componentType, GameObject gameObject, IEnumerable<object> extraArgs = null)
        {
            Assert.IsNotNull(gameObject, "InstantiateComponent needs a GameObject to add '" + componentType.PrettyName() + "' to.");
            // Zenject wants a concrete Component type here; this stub also takes an interface or
            // abstract type that has exactly one concrete Component implementation.
            var component = gameObject.AddComponent(ComponentTypeFor(componentType));
            InjectCore(component, TypeValuePair.FromObjects(extraArgs));
            return component;
        }

        public T InstantiateComponentOnNewGameObject<T>() where T : Component
        {
            return InstantiateComponentOnNewGameObject<T>(typeof(T).Name);
        }

        public T InstantiateComponentOnNewGameObject<T>(string gameObjectName) where T : Component
        {
            return InstantiateComponentOnNewGameObject<T>(gameObjectName, null);
        }

        public T InstantiateComponentOnNewGameObject<T>(string gameObjectName, IEnumerable<object> extraArgs) where T : Component
        {
            return (T)InstantiateComponentOnNewGameObjectCore(typeof(T), gameObjectName, null, TypeValuePair.FromObjects(extraArgs), null);
        }

        private Component InstantiateComponentOnNewGameObjectCore(Type componentType, string name, Transform parent,
                                                                  List<TypeValuePair> args, Action<object> constructed)
        {
            var go = new GameObject(name ?? componentType.Name);
            go.SetActive(false);
            parent ??= DefaultParentOrNull();
            if (parent != null) go.transform.SetParent(parent, false);
            var component = go.AddComponent(componentType);
            constructed?.Invoke(component);
            InjectCore(component, args);
            go.SetActive(true);
            return component;
        }

        public GameObject InstantiatePrefab(Object prefab)
        {
            return InstantiatePrefab(prefab, null);
        }

        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform)
        {
            return InstantiatePrefabCore(prefab, parentTransform, null, Enumerable.Empty<Type>(), null, null, null);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab)
        {
            return InstantiatePrefabForComponent<T>(prefab, null, null);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform, IEnumerable<object> extraArgs)
        {
            return (T)InstantiatePrefabForComponent(typeof(T), prefab, parentTransform, extraArgs);
        }

        public object InstantiatePrefabForComponent(Type componentType, Object prefab, Transform parentTransform, IEnumerable<object> extraArgs)
        {
            var go = InstantiatePrefabCore(prefab, parentTransform, null, new[] { componentType }, componentType, TypeValuePair.FromObjects(extraArgs), null);
            var component = go.GetComponentInChildren(componentType, true);
            if (component == null)
            {
                throw new ZenjectException("The instance of prefab '" + (prefab != null ? prefab.name : "(none)") + "' has no component of type '"
                                           + componentType.PrettyName() + "'.");
            }

            return component;
        }

        private GameObject InstantiatePrefabCore(Object prefab, Transform parent, string name, IEnumerable<Type> wanted, Type argsTarget,
                                                 List<TypeValuePair> args, Action<GameObject> created)
        {
            var wantedTypes = wanted.Where(t => t != null).ToList();
            GameObject source = prefab as GameObject;
            if (source == null && prefab is Component component && component != null) source = component.gameObject;
            parent ??= DefaultParentOrNull();

            GameObject go;
            // Zenject fails on a null prefab, where this stub builds a blank inactive object named
            // after the first wanted type.
            if (source == null)
            {
                go = new GameObject(name ?? (wantedTypes.Count > 0 ? wantedTypes[0].Name : "GameObject"));
                go.SetActive(false);
                if (parent != null) go.transform.SetParent(parent, false);
            }
            else
            {
                var wasActive = source.activeSelf;
                if (wasActive) source.SetActive(false);
                try
                {
                    go = parent != null ? Object.Instantiate(source, parent) : Object.Instantiate(source);
                }
                finally
                {
                    if (wasActive) source.SetActive(true);
                }

                if (name != null) go.name = name;
            }

            // Zenject reports an error when the prefab lacks the requested component; this stub
            // adds one instead.
            foreach (var type in wantedTypes)
            {
                if (go.GetComponentInChildren(type, true) != null) continue;
                var concrete = ComponentTypeForOrNull(type);
                if (concrete != null) go.AddComponent(concrete);
            }

            go.Injector = InjectAdded;
            created?.Invoke(go);
            InjectGameObjectCore(go, argsTarget, args);
            go.SetActive(true);
            return go;
        }

        // A component that a placeholder adds on demand: a binding it lacks is logged, as the scene would
        // have failed to load, and the component still runs.
        internal void InjectAdded(Component component)
        {
            try
            {
                QueueForInject(component);
            }
            catch (ZenjectException e)
            {
                Debug.LogException(e);
            }
        }

        private Transform DefaultParentOrNull()
        {
            return DefaultParent != null ? DefaultParent : null;
        }

        private static Type ComponentTypeFor(Type type)
        {
            var concrete = ComponentTypeForOrNull(type);
            if (concrete != null) return concrete;
            throw new ZenjectException("Cannot add a component for '" + type.PrettyName()
                                       + "': it is not a concrete Component type and no single Component class implements it.");
        }

        // The type itself when it is a concrete Component; for an interface or abstract class, its only
        // concrete Component implementation among the loaded assemblies (null when none or several).
        private static Type ComponentTypeForOrNull(Type type)
        {
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters) return type;
            if (!type.IsInterface && !type.IsAbstract) return null;
            lock (ComponentImplementations)
            {
                if (ComponentImplementations.TryGetValue(type, out var cached)) return cached;
                var candidates = AppDomain.CurrentDomain.GetAssemblies()
                                          .SelectMany(LoadableTypes)
                                          .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                                                      && typeof(Component).IsAssignableFrom(t) && type.IsAssignableFrom(t))
                                          .Take(2)
                                          .ToList();
                var result = candidates.Count == 1 ? candidates[0] : null;
                ComponentImplementations[type] = result;
                return result;
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        // Builds the NonLazy bindings in binding order, then injects the queued instances (a queued
        // instance that is resolved earlier gets injected right then, see InjectIfPending).
        public void ResolveRoots()
        {
            foreach (var info in _bindings.ToList())
            {
                if (!info.NonLazy) continue;
                var contract = info.ContractTypes.FirstOrDefault() ?? info.ConcreteType;
                ProvideAll(info, contract, new InjectContext(this, contract));
            }

            while (_injectQueue.Count > 0)
            {
                var next = _injectQueue[0];
                _injectQueue.RemoveAt(0);
                if (!IsInjected(next)) Inject(next);
            }

            _rootsResolved = true;
        }
    }
}
