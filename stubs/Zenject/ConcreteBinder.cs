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

        public ConcreteBinder FromComponentInNewPrefab(Object prefab)
        {
            // No prefab check is made here, so a null prefab is accepted, where Zenject rejects it
            // at bind time.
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

        public ConcreteBinder NonLazy()
        {
            Info.NonLazy = true;
            return this;
        }
    }
}
