// Stands in for Zenject's Installer<...> classes: a plain stand-in written from this program's callers.
// ProjectContext.Install takes them among its installer types.

namespace Zenject
{
    public abstract class Installer<TDerived> : InstallerBase where TDerived : Installer<TDerived>
    {
    }

    public abstract class Installer<TParam1, TDerived> : InstallerBase where TDerived : Installer<TParam1, TDerived>
    {
    }

    public abstract class Installer<TParam1, TParam2, TDerived> : InstallerBase where TDerived : Installer<TParam1, TParam2, TDerived>
    {
    }
}
