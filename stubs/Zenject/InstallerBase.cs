// Stands in for Zenject's InstallerBase: a plain stand-in written from this program's callers.
// A plain (non-component) installer; the container injects it before InstallBindings runs.
namespace Zenject
{
    public abstract class InstallerBase : IInstaller
    {

        public abstract void InstallBindings();
    }
}
