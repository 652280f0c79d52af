// Stands in for Supyrb Signals' ISignal: a plain stand-in written from this program's callers.
namespace Supyrb
{
    public interface ISignal
    {
    }
}
