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

        public FactoryBinder FromComponentInNewPrefab(Object prefab)
        {
            _value.Kind = ProviderKind.ComponentInNewPrefab;
            _value.Prefab = prefab;
            return this;
        }
    }
}
