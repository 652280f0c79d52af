// Stands in for Zenject's fluent binding chain (ConcreteIdBinder / FromBinder / ScopeConcreteIdArgConditionCopyNonLazyBinder):
// a plain stand-in written from this program's callers. Every step returns the same binder, so the
// calls can be chained in the order the callers use (Bind -> WithId -> To -> From... -> As... -> NonLazy).
using System;
using System.Linq;
using ModestTree;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class ConcreteBinder
    {
        internal readonly BindInfo Info;

        internal ConcreteBinder(BindInfo info)
        {
            Info = info;
        }

        public ConcreteBinder WithId(object id)
        {
            Info.Id = id;
            return this;
        }

        public ConcreteBinder To<TConcrete>()
        {
            return To(typeof(TConcrete));
        }

        public ConcreteBinder To(Type concreteType)
        {
            foreach (var contract in Info.ContractTypes)
            {
                Assert.That(concreteType.DerivesFromOrEqual(contract),
                    "Cannot bind '{0}' to '{1}': it does not derive from or implement it.", contract.PrettyName(), concreteType.PrettyName());
            }

            Info.ConcreteType = concreteType;
            return this;
        }

        public ConcreteBinder ToSelf()
        {
            Info.ConcreteType = null;
            return this;
        }

        public ConcreteBinder FromNew()
        {
            Info.Kind = ProviderKind.New;
            return this;
        }

        public ConcreteBinder FromInstance(object instance)
        {
            foreach (var contract in Info.ContractTypes)
            {
                Assert.That(instance == null || contract.IsInstanceOfType(instance),
                    "Cannot bind '{0}' to an instance of '{1}'.", contract.PrettyName(), instance?.GetType().PrettyName());
            }

            Info.Kind = ProviderKind.Instance;
            Info.Instance = instance;
            Info.Container.QueueForInject(instance);
            return this;
        }

        public ConcreteBinder FromMethod(Func<InjectContext, object> method)
        {
            Info.Kind = ProviderKind.Method;
            Info.Method = method;
            return this;
        }

        public ConcreteBinder FromMethod(Func<object> method)
        {
            return FromMethod(_ => method());
        }

        public ConcreteBinder FromResolve(object id = null)
        {
            Info.Kind = ProviderKind.Resolve;
            Info.ResolveId = id;
            return this;
        }

        public ConcreteBinder FromFactory<TFactory>() where TFactory : IFactory
        {
            Info.Kind = ProviderKind.Factory;
            Info.FactoryType = typeof(TFactory);
            return this;
        }

        public ConcreteBinder FromComponentInNewPrefab(Object prefab)
        {
            Info.Kind = ProviderKind.ComponentInNewPrefab;
            Info.Prefab = prefab;
            Info.AllComponents = false;
            return this;
        }

        public ConcreteBinder FromComponentsInNewPrefab(Object prefab)
        {
            FromComponentInNewPrefab(prefab);
            Info.AllComponents = true;
            return this;
        }

        public ConcreteBinder FromNewComponentOnNewGameObject()
        {
            Info.Kind = ProviderKind.NewComponentOnNewGameObject;
            return this;
        }

        public ConcreteBinder FromNewComponentOn(GameObject gameObject)
        {
            return FromNewComponentOn(_ => gameObject);
        }

        public ConcreteBinder FromNewComponentOn(Func<InjectContext, GameObject> gameObjectGetter)
        {
            Info.Kind = ProviderKind.NewComponentOn;
            Info.TargetGameObject = gameObjectGetter;
            return this;
        }

        public ConcreteBinder FromComponentOn(GameObject gameObject)
        {
            return FromComponentOn(_ => gameObject);
        }

        public ConcreteBinder FromComponentOn(Func<InjectContext, GameObject> gameObjectGetter)
        {
            Info.Kind = ProviderKind.ComponentOn;
            Info.TargetGameObject = gameObjectGetter;
            return this;
        }

        public ConcreteBinder FromComponentInHierarchy(bool includeInactive = true)
        {
            Info.Kind = ProviderKind.ComponentInHierarchy;
            Info.IncludeInactive = includeInactive;
            return this;
        }

        public ConcreteBinder UnderTransform(Transform parent)
        {
            return UnderTransform(_ => parent);
        }

        public ConcreteBinder UnderTransform(Func<InjectContext, Transform> parentGetter)
        {
            Info.Parent = parentGetter;
            return this;
        }

        public ConcreteBinder WithGameObjectName(string gameObjectName)
        {
            Info.GameObjectName = gameObjectName;
            return this;
        }

        public ConcreteBinder AsSingle()
        {
            Info.Scope = ScopeKind.Single;
            return this;
        }

        public ConcreteBinder AsCached()
        {
            Info.Scope = ScopeKind.Cached;
            return this;
        }

        public ConcreteBinder AsTransient()
        {
            Info.Scope = ScopeKind.Transient;
            return this;
        }

        public ConcreteBinder WithArguments(params object[] args)
        {
            Info.Arguments.AddRange(TypeValuePair.FromObjects(args));
            return this;
        }

        public ConcreteBinder OnInstantiated(Action<InjectContext, object> callback)
        {
            Info.OnInstantiated += callback;
            return this;
        }

        public ConcreteBinder OnInstantiated<T>(Action<InjectContext, T> callback)
        {
            return OnInstantiated((ctx, obj) =>
            {
                if (obj is T typed) callback(ctx, typed);
            });
        }

        public ConcreteBinder When(Func<InjectContext, bool> condition)
        {
            Info.Condition = condition;
            return this;
        }

        public ConcreteBinder WhenInjectedInto<T>()
        {
            return WhenInjectedInto(typeof(T));
        }

        public ConcreteBinder WhenInjectedInto(params Type[] targets)
        {
            return When(ctx => ctx.ObjectType != null && targets.Any(t => ctx.ObjectType.DerivesFromOrEqual(t)));
        }

        public ConcreteBinder WhenNotInjectedInto<T>()
        {
            return When(ctx => ctx.ObjectType == null || !ctx.ObjectType.DerivesFromOrEqual(typeof(T)));
        }

        public ConcreteBinder IfNotBound()
        {
            Info.IfNotBound = true;
            return this;
        }

        public ConcreteBinder NonLazy()
        {
            Info.NonLazy = true;
            return this;
        }

        public ConcreteBinder Lazy()
        {
            Info.NonLazy = false;
            return this;
        }
    }
}
