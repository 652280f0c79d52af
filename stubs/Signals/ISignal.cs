// Stands in for Supyrb Signals' ISignal: a plain stand-in written from this program's callers.
namespace Supyrb
{
    public interface ISignal
    {
        int ListenerCount { get; }
        void Pause();
        void Continue();
        void Consume();
        void Clear();
    }
}
