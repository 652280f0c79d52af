// Stands in for Zenject's InstallerBase: a plain stand-in written from this program's callers.
// A plain (non-component) installer; the container injects it before InstallBindings runs.
namespace Zenject
{
    public abstract class InstallerBase : IInstaller
    {
        [Inject] private DiContainer _container;

        protected DiContainer Container
        {
            get { return _container; }
        }

        public virtual bool IsEnabled
        {
            get { return true; }
        }

        public abstract void InstallBindings();
    }
}
