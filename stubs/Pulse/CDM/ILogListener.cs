// Stands in for the physiology engine's log listener interface (Pulse.CDM.ILogListener); a plain
// stand-in written from this program's callers.
namespace Pulse.CDM
{
    public interface ILogListener
    {
        void Debug(string msg);
        void Info(string msg);
        void Warning(string msg);
        void Error(string msg);
        void Fatal(string msg);
    }
}
