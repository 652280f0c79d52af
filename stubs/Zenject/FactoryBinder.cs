// Stands in for Zenject's factory binding chain (FactoryFromBinder and friends): a plain stand-in
// written from this program's callers. The From... steps say how each Create call builds a value;
// WithId/As.../NonLazy apply to the factory object itself (cached by default).
using System;
using ModestTree;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class FactoryBinder
    {
        private readonly BindInfo _factory;
        private readonly BindInfo _value;

        internal FactoryBinder(BindInfo factory, BindInfo value)
        {
            _factory = factory;
            _value = value;
        }

        public FactoryBinder WithId(object id)
        {
            _factory.Id = id;
            return this;
        }

        public FactoryBinder To<TConcrete>()
        {
            Assert.That(typeof(TConcrete).DerivesFromOrEqual(_value.ContractTypes[0]),
                "Factory value '{0}' cannot be built as '{1}'.", _value.ContractTypes[0].PrettyName(), typeof(TConcrete).PrettyName());
            _value.ConcreteType = typeof(TConcrete);
            return this;
        }

        public FactoryBinder FromNew()
        {
            _value.Kind = ProviderKind.New;
            return this;
        }

        public FactoryBinder FromInstance(object instance)
        {
            _value.Kind = ProviderKind.Instance;
            _value.Instance = instance;
            return this;
        }

        public FactoryBinder FromResolve(object id = null)
        {
            _value.Kind = ProviderKind.Resolve;
            _value.ResolveId = id;
            return this;
        }

        public FactoryBinder FromMethod(Func<DiContainer, object> method)
        {
            _value.Kind = ProviderKind.Method;
            _value.Method = ctx => method(ctx.Container);
            return this;
        }

        public FactoryBinder FromFactory<TFactory>() where TFactory : IFactory
        {
            _value.Kind = ProviderKind.Factory;
            _value.FactoryType = typeof(TFactory);
            return this;
        }

        public FactoryBinder FromComponentInNewPrefab(Object prefab)
        {
            _value.Kind = ProviderKind.ComponentInNewPrefab;
            _value.Prefab = prefab;
            return this;
        }

        public FactoryBinder FromNewComponentOnNewGameObject()
        {
            _value.Kind = ProviderKind.NewComponentOnNewGameObject;
            return this;
        }

        public FactoryBinder FromNewComponentOn(GameObject gameObject)
        {
            _value.Kind = ProviderKind.NewComponentOn;
            _value.TargetGameObject = _ => gameObject;
            return this;
        }

        public FactoryBinder UnderTransform(Transform parent)
        {
            _value.Parent = _ => parent;
            return this;
        }

        public FactoryBinder UnderTransform(Func<InjectContext, Transform> parentGetter)
        {
            _value.Parent = parentGetter;
            return this;
        }

        public FactoryBinder WithGameObjectName(string gameObjectName)
        {
            _value.GameObjectName = gameObjectName;
            return this;
        }

        public FactoryBinder AsSingle()
        {
            _factory.Scope = ScopeKind.Single;
            return this;
        }

        public FactoryBinder AsCached()
        {
            _factory.Scope = ScopeKind.Cached;
            return this;
        }

        public FactoryBinder NonLazy()
        {
            _factory.NonLazy = true;
            return this;
        }

        public FactoryBinder Lazy()
        {
            _factory.NonLazy = false;
            return this;
        }
    }
}
