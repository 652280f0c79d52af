// Part of the Zenject stand-in (a plain stand-in written from this program's callers): what one
// Bind... statement says. The fluent binders fill it; DiContainer reads it when resolving.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    internal enum ProviderKind
    {
        New,
        Instance,
        Method,
        Resolve,
        ComponentInNewPrefab,
        NewComponentOnNewGameObject,
        NewComponentOn,
        ComponentOn,
        ComponentInHierarchy,
        Factory
    }

    internal enum ScopeKind
    {
        Transient,
        Cached,
        Single
    }

    internal sealed class BindInfo
    {
        public BindInfo(DiContainer container, List<Type> contractTypes)
        {
            Container = container;
            ContractTypes = contractTypes;
        }

        public readonly DiContainer Container;
        public readonly List<Type> ContractTypes;
        public object Id;
        public Type ConcreteType;
        public ProviderKind Kind = ProviderKind.New;
        public object Instance;
        public Func<InjectContext, object> Method;
        public object ResolveId;
        public Object Prefab;
        public bool AllComponents;
        public bool IncludeInactive = true;
        public Func<InjectContext, GameObject> TargetGameObject;
        public Func<InjectContext, Transform> Parent;
        public string GameObjectName;
        public Type FactoryType;
        public object FactoryInstance;
        public readonly List<TypeValuePair> Arguments = new List<TypeValuePair>();
        public ScopeKind Scope = ScopeKind.Transient;
        public bool NonLazy;
        public bool IfNotBound;
        public Func<InjectContext, bool> Condition;
        public Action<InjectContext, object> OnInstantiated;

        // Scoped results: one instance per concrete type, and the prefab/new object they live on.
        public readonly Dictionary<Type, object> Cache = new Dictionary<Type, object>();
        public GameObject CachedGameObject;

        public Type ConcreteFor(Type contract)
        {
            return ConcreteType ?? contract;
        }
    }
}
