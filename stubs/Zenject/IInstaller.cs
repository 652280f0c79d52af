// Stands in for Zenject's IInstaller: a plain stand-in written from this program's callers.
namespace Zenject
{
    public interface IInstaller
    {
    }
}
