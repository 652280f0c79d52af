// Stands in for the physiology engine's Unity wrapper (Pulse.Unity.PulseUnityEngine); a plain
// stand-in written from this program's callers. Everything is done by the engine stand-in.
namespace Pulse.Unity
{
    public class PulseUnityEngine : PulseEngine
    {
        public PulseUnityEngine(eModelType model = eModelType.HumanAdultWholeBody, string dataDir = "./") : base(model, dataDir)
        {
        }
    }
}
