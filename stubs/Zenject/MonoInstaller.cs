// Stands in for Zenject's MonoInstaller: a plain stand-in written from this program's callers.
// A component whose InstallBindings adds bindings to the container of the context it belongs to.
using UnityEngine;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour, IInstaller
    {
        [Inject] private DiContainer _container;

        protected DiContainer Container
        {
            get { return _container; }
        }

        public virtual bool IsEnabled
        {
            get { return enabled; }
        }

        public abstract void InstallBindings();
    }
}
