// Stands in for Zenject's life-cycle interfaces: a plain stand-in written from this program's callers.
// Objects bound under these contracts are called by their context (see Kernel).
namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }

    public interface ITickable
    {
        void Tick();
    }

    public interface ILateTickable
    {
        void LateTick();
    }

    public interface IFixedTickable
    {
        void FixedTick();
    }

    public interface ILateDisposable
    {
        void LateDispose();
    }
}
