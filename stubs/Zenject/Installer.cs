// Stands in for Zenject's Installer<...> classes: a plain stand-in written from this program's callers.
// The static Install creates the installer through the container (parameters go in as extra arguments)
// and runs its InstallBindings.
using System.Collections.Generic;

namespace Zenject
{
    public abstract class Installer<TDerived> : InstallerBase where TDerived : Installer<TDerived>
    {
        public static void Install(DiContainer container)
        {
            ((TDerived)container.InstantiateExplicit(typeof(TDerived), new List<TypeValuePair>())).InstallBindings();
        }
    }

    public abstract class Installer<TParam1, TDerived> : InstallerBase where TDerived : Installer<TParam1, TDerived>
    {
        public static void Install(DiContainer container, TParam1 param1)
        {
            var args = new List<TypeValuePair> { new TypeValuePair(typeof(TParam1), param1) };
            ((TDerived)container.InstantiateExplicit(typeof(TDerived), args)).InstallBindings();
        }
    }

    public abstract class Installer<TParam1, TParam2, TDerived> : InstallerBase where TDerived : Installer<TParam1, TParam2, TDerived>
    {
        public static void Install(DiContainer container, TParam1 param1, TParam2 param2)
        {
            var args = new List<TypeValuePair> { new TypeValuePair(typeof(TParam1), param1), new TypeValuePair(typeof(TParam2), param2) };
            ((TDerived)container.InstantiateExplicit(typeof(TDerived), args)).InstallBindings();
        }
    }
}
