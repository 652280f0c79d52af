// Stands in for Zenject's DiContainer: a plain stand-in written from this program's callers.
// This part holds the bindings and resolves them (scopes, ids, conditions, lists, parent containers);
// DiContainer.Instantiate.cs creates and injects objects, prefabs and components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModestTree;
using ModestTree.Util;
using UnityEngine;

namespace Zenject
{
    public partial class DiContainer
    {
        private readonly DiContainer _parent;
        private readonly List<BindInfo> _bindings = new List<BindInfo>();
        private readonly Dictionary<Type, List<BindInfo>> _byContract = new Dictionary<Type, List<BindInfo>>();
        private readonly List<object> _injectQueue = new List<object>();
        private readonly HashSet<(BindInfo, Type)> _building = new HashSet<(BindInfo, Type)>();
        private readonly List<ValuePair<Type, int>> _executionOrders = new List<ValuePair<Type, int>>();
        private bool _rootsResolved;

        public DiContainer()
        {
        }

        public DiContainer(DiContainer parentContainer)
        {
            _parent = parentContainer;
        }

        // Where new GameObjects go when no parent is given (the context's transform for the project context).
        public Transform DefaultParent { get; set; }

        // ---- Binding ----

        public ConcreteBinder Bind<TContract>()
        {
            return Bind(typeof(TContract));
        }

        public ConcreteBinder Bind<TContract1, TContract2>()
        {
            return Bind(typeof(TContract1), typeof(TContract2));
        }

        public ConcreteBinder Bind<TContract1, TContract2, TContract3>()
        {
            return Bind(typeof(TContract1), typeof(TContract2), typeof(TContract3));
        }

        public ConcreteBinder Bind<TContract1, TContract2, TContract3, TContract4>()
        {
            return Bind(typeof(TContract1), typeof(TContract2), typeof(TContract3), typeof(TContract4));
        }

        public ConcreteBinder Bind(params Type[] contractTypes)
        {
            return Bind((IEnumerable<Type>)contractTypes);
        }

        public ConcreteBinder Bind(IEnumerable<Type> contractTypes)
        {
            var contracts = contractTypes.Distinct().ToList();
            Assert.That(contracts.Count > 0, "Bind needs at least one contract type.");
            return new ConcreteBinder(Register(new BindInfo(this, contracts)));
        }

        public ConcreteBinder BindInterfacesTo<T>()
        {
            return BindInterfacesTo(typeof(T));
        }

        public ConcreteBinder BindInterfacesTo(Type type)
        {
            var binder = new ConcreteBinder(Register(new BindInfo(this, type.GetInterfaces().ToList())));
            binder.Info.ConcreteType = type;
            return binder;
        }

        public ConcreteBinder BindInterfacesAndSelfTo<T>()
        {
            return BindInterfacesAndSelfTo(typeof(T));
        }

        public ConcreteBinder BindInterfacesAndSelfTo(Type type)
        {
            return Bind(type.GetInterfaces().Concat(new[] { type })).To(type);
        }

        public FactoryBinder BindFactory<TValue, TFactory>() where TFactory : PlaceholderFactory<TValue>
        {
            return BindFactoryCore(typeof(TValue), typeof(TFactory));
        }

        public FactoryBinder BindFactory<TParam1, TValue, TFactory>() where TFactory : PlaceholderFactory<TParam1, TValue>
        {
            return BindFactoryCore(typeof(TValue), typeof(TFactory));
        }

        // The factory object is bound (cached); each Create builds a value from valueInfo, which is not
        // itself a binding of the container.
        private FactoryBinder BindFactoryCore(Type valueType, Type factoryType)
        {
            var valueInfo = new BindInfo(this, new List<Type> { valueType });
            var factoryInfo = Register(new BindInfo(this, new List<Type> { factoryType }));
            factoryInfo.Scope = ScopeKind.Cached;
            factoryInfo.Kind = ProviderKind.Method;
            factoryInfo.Method = ctx =>
            {
                var factory = (IPlaceholderFactory)Instantiate(factoryType);
                factory.SetCreator(args => Provide(valueInfo, valueType, new InjectContext(this, valueType) { ObjectType = factoryType }, args));
                return factory;
            };
            return new FactoryBinder(factoryInfo, valueInfo);
        }

        internal int ExecutionOrderOf(object instance)
        {
            for (var c = this; c != null; c = c._parent)
            {
                var match = c._executionOrders.FirstOrDefault(p => p.First.IsInstanceOfType(instance));
                if (match != null) return match.Second;
            }

            return 0;
        }

        public bool HasBindingId(Type contractType, object id)
        {
            for (var c = this; c != null; c = c._parent)
            {
                if (c._byContract.TryGetValue(contractType, out var list) && list.Any(i => Equals(i.Id, id))) return true;
            }

            return false;
        }

        private BindInfo Register(BindInfo info)
        {
            _bindings.Add(info);
            foreach (var contract in info.ContractTypes)
            {
                if (!_byContract.TryGetValue(contract, out var list)) _byContract[contract] = list = new List<BindInfo>();
                list.Add(info);
            }

            return info;
        }

        // ---- Resolving ----

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type contractType)
        {
            return ResolveId(contractType, null);
        }

        public object ResolveId(Type contractType, object id)
        {
            return Resolve(new InjectContext(this, contractType, id));
        }

        public T TryResolve<T>() where T : class
        {
            return (T)TryResolve(typeof(T));
        }

        public object TryResolve(Type contractType)
        {
            return TryResolveId(contractType, null);
        }

        public object TryResolveId(Type contractType, object id)
        {
            return Resolve(new InjectContext(this, contractType, id, true));
        }

        public object Resolve(InjectContext context)
        {
            context.Container ??= this;
            if (TryResolveCore(context, out var result) || context.Optional) return result;
            throw new ZenjectException(MissingMessage(context));
        }

        internal List<T> ResolveAllLocal<T>()
        {
            return ResolveAllCore(typeof(T), null, new InjectContext(this, typeof(T)), false).Cast<T>().ToList();
        }

        internal bool TryResolveCore(InjectContext ctx, out object result)
        {
            var type = ctx.MemberType;
            for (var c = this; c != null; c = c._parent)
            {
                var matches = c.LocalMatches(type, ctx.Identifier, ctx);
                if (matches.Count > 1)
                {
                    throw new ZenjectException("Found " + matches.Count + " bindings for '" + type.PrettyName() + "'" + IdText(ctx.Identifier)
                                               + " where only one was expected" + TargetText(ctx)
                                               + ". Inject a List<" + type.PrettyName() + "> to get them all, or tell them apart WithId.");
                }

                if (matches.Count == 1)
                {
                    result = c.Provide(matches[0], type, ctx, null);
                    return true;
                }
            }

            if (type == typeof(DiContainer) && ctx.Identifier == null)
            {
                result = this;
                return true;
            }

            var element = CollectionElementType(type);
            if (element != null)
            {
                var items = ResolveAllCore(element, ctx.Identifier, ctx, true);
                result = type.IsArray ? ToArray(element, items) : MakeList(element, items);
                return true;
            }

            result = type.IsValueType ? Activator.CreateInstance(type) : null;
            return false;
        }

        private List<object> ResolveAllCore(Type type, object id, InjectContext ctx, bool includeParents)
        {
            var result = new List<object>();
            for (var c = this; c != null; c = includeParents ? c._parent : null)
            {
                foreach (var info in c.LocalMatches(type, id, ctx)) result.AddRange(c.ProvideAll(info, type, ctx));
            }

            return result;
        }

        private List<BindInfo> LocalMatches(Type contract, object id, InjectContext ctx)
        {
            if (!_byContract.TryGetValue(contract, out var list)) return new List<BindInfo>();
            var matches = list.Where(i => Equals(i.Id, id) && (i.Condition == null || i.Condition(ctx))).ToList();
            if (matches.Any(i => i.IfNotBound))
            {
                // An IfNotBound binding only counts when nothing else is bound (and then only the first one).
                var bound = matches.Any(i => !i.IfNotBound) || (_parent != null && _parent.HasBindingId(contract, id));
                var keep = bound ? null : matches.First(m => m.IfNotBound);
                matches.RemoveAll(i => i.IfNotBound && i != keep);
            }

            return matches;
        }

        private static Type CollectionElementType(Type type)
        {
            if (type.IsArray && type.GetArrayRank() == 1) return type.GetElementType();
            if (!type.IsGenericType) return null;
            var def = type.GetGenericTypeDefinition();
            return def == typeof(List<>) || def == typeof(IEnumerable<>) || def == typeof(IList<>) || def == typeof(IReadOnlyList<>)
                   || def == typeof(ICollection<>) || def == typeof(IReadOnlyCollection<>)
                ? type.GetGenericArguments()[0]
                : null;
        }

        private static IList MakeList(Type element, IEnumerable<object> items)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            foreach (var item in items) list.Add(item);
            return list;
        }

        private static Array ToArray(Type element, List<object> items)
        {
            var array = Array.CreateInstance(element, items.Count);
            for (var i = 0; i < items.Count; i++) array.SetValue(items[i], i);
            return array;
        }

        // ---- Providing instances for a binding ----

        private List<object> ProvideAll(BindInfo info, Type contract, InjectContext ctx)
        {
            var first = Provide(info, contract, ctx, null);
            if (!info.AllComponents || info.CachedGameObject == null && !(first is Component)) return new List<object> { first };
            var go = info.CachedGameObject ?? ((Component)first).gameObject;
            var all = go.GetComponentsInChildren(info.ConcreteFor(contract), true).Cast<object>().ToList();
            return all.Count > 0 ? all : new List<object> { first };
        }

        internal object Provide(BindInfo info, Type contract, InjectContext ctx, List<TypeValuePair> args)
        {
            var concrete = info.ConcreteFor(contract);
            if (info.Kind == ProviderKind.Instance)
            {
                InjectIfPending(info.Instance);
                return info.Instance;
            }

            var scoped = info.Scope != ScopeKind.Transient;
            if (scoped && info.Cache.TryGetValue(concrete, out var existing)) return existing;
            if (scoped && info.CachedGameObject != null && info.Kind == ProviderKind.ComponentInNewPrefab)
            {
                // The prefab already exists (possibly still being injected): take the component from it.
                return info.Cache[concrete] = ComponentOnPrefabInstance(info, info.CachedGameObject, concrete);
            }

            if (!_building.Add((info, concrete)))
            {
                throw new ZenjectException("Circular dependency: building '" + concrete.PrettyName() + "' needs another '"
                                           + concrete.PrettyName() + "' first" + TargetText(ctx)
                                           + ". A constructor or method cycle cannot be built; inject one side through a field.");
            }

            try
            {
                var allArgs = info.Arguments.Concat(args ?? Enumerable.Empty<TypeValuePair>()).ToList();
                Action<object> constructed = obj =>
                {
                    if (scoped) info.Cache[concrete] = obj;
                };
                var result = Create(info, concrete, ctx, allArgs, constructed);
                if (scoped) info.Cache[concrete] = result;
                info.OnInstantiated?.Invoke(ctx, result);
                return result;
            }
            finally
            {
                _building.Remove((info, concrete));
            }
        }

        private object Create(BindInfo info, Type concrete, InjectContext ctx, List<TypeValuePair> args, Action<object> constructed)
        {
            switch (info.Kind)
            {
                case ProviderKind.Method:
                    return info.Method(new InjectContext(this, concrete, info.Id) { ObjectType = ctx.ObjectType, ObjectInstance = ctx.ObjectInstance, ParentContext = ctx });
                case ProviderKind.Resolve:
                    return Resolve(new InjectContext(this, concrete, info.ResolveId) { ObjectType = ctx.ObjectType, ParentContext = ctx });
                case ProviderKind.Factory:
                    return CreateFromFactory(info, concrete, args);
                case ProviderKind.ComponentInNewPrefab:
                {
                    var wanted = info.ContractTypes.Select(info.ConcreteFor).Append(concrete).Distinct();
                    var go = InstantiatePrefabCore(info.Prefab, ParentFor(info, ctx), info.GameObjectName, wanted, concrete, args,
                        g =>
                        {
                            if (info.Scope != ScopeKind.Transient) info.CachedGameObject = g;
                        });
                    return ComponentOnPrefabInstance(info, go, concrete);
                }
                case ProviderKind.NewComponentOnNewGameObject:
                    return InstantiateComponentOnNewGameObjectCore(ComponentTypeFor(concrete), info.GameObjectName, ParentFor(info, ctx), args, constructed);
                case ProviderKind.NewComponentOn:
                {
                    var component = info.TargetGameObject(ctx).AddComponent(ComponentTypeFor(concrete));
                    constructed(component);
                    InjectCore(component, args);
                    return component;
                }
                case ProviderKind.ComponentOn:
                {
                    var target = info.TargetGameObject(ctx);
                    var component = target != null ? target.GetComponent(concrete) : null;
                    if (component == null) throw new ZenjectException("No component of type '" + concrete.PrettyName() + "' on '" + (target != null ? target.name : "null") + "'.");
                    return component;
                }
                case ProviderKind.ComponentInHierarchy:
                {
                    // This stub searches every loaded scene with FindObjectsOfType and takes
                    // whatever Unity returns first; Zenject's FromComponentInHierarchy searches
                    // only the scene hierarchy of the current context and its parent contexts.
                    var found = UnityEngine.Object.FindObjectsOfType(concrete, info.IncludeInactive).FirstOrDefault();
                    if (found == null) throw new ZenjectException("No component of type '" + concrete.PrettyName() + "' exists in the hierarchy" + TargetText(ctx) + ".");
                    return found;
                }
                default:
                    if (typeof(Component).IsAssignableFrom(concrete))
                    {
                        return InstantiateComponentOnNewGameObjectCore(concrete, info.GameObjectName, ParentFor(info, ctx), args, constructed);
                    }

                    return InstantiateCore(concrete, args, constructed);
            }
        }

        private object CreateFromFactory(BindInfo info, Type concrete, List<TypeValuePair> args)
        {
            info.FactoryInstance ??= Instantiate(info.FactoryType);
            // This stub picks the first public method named Create whose parameter count equals
            // the number of arguments, found by reflection and with no check of the parameter
            // types; Zenject's FromFactory calls the factory through its IFactory interface
            // instead.
            var create = info.FactoryType.GetMethods().FirstOrDefault(m => m.Name == "Create" && m.GetParameters().Length == args.Count);
            if (create == null) throw new ZenjectException("Factory '" + info.FactoryType.PrettyName() + "' has no Create method taking " + args.Count + " argument(s).");
            return Invoke(create, info.FactoryInstance, args.Select(a => a.Value).ToArray());
        }

        private Transform ParentFor(BindInfo info, InjectContext ctx)
        {
            return info.Parent != null ? info.Parent(ctx) : null;
        }

        private static object ComponentOnPrefabInstance(BindInfo info, GameObject go, Type concrete)
        {
            var component = go.GetComponentInChildren(concrete, true);
            if (component == null)
            {
                throw new ZenjectException("The instance of prefab '" + (info.Prefab != null ? info.Prefab.name : "(none)")
                                           + "' has no component of type '" + concrete.PrettyName() + "'.");
            }

            return component;
        }

        // ---- Messages ----

        private static string IdText(object id)
        {
            return id != null ? " with id '" + id + "'" : "";
        }

        private static string TargetText(InjectContext ctx)
        {
            if (ctx?.ObjectType == null) return "";
            return " while building '" + ctx.ObjectType.PrettyName() + "'" + (ctx.MemberName != null ? " (member '" + ctx.MemberName + "')" : "");
        }

        private static string MissingMessage(InjectContext ctx)
        {
            return "Unable to resolve '" + ctx.MemberType.PrettyName() + "'" + IdText(ctx.Identifier) + TargetText(ctx)
                   + ": nothing is bound to it in the container or its parents.";
        }
    }
}
