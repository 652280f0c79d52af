// Stands in for the physiology engine's event interface and event types (Pulse.CDM.IEventHandler,
// SEEventChange, eEvent); a plain stand-in written from this program's callers.
namespace Pulse.CDM
{
    public enum eEvent
    {
        Antidiuresis = 0, Bradycardia, Bradypnea, BrainOxygenDeficit, CardiacArrest, CardiogenicShock,
        CriticalBrainOxygenDeficit, Dehydration, Fatigue, Hypercapnia, Hyperglycemia, Hyperthermia, Hypoglycemia,
        Hypothermia, Hypoxia, HypovolemicShock, IrreversibleState, MetabolicAcidosis, MetabolicAlkalosis,
        RespiratoryAcidosis, RespiratoryAlkalosis, StartOfCardiacCycle, StartOfExhale, StartOfInhale, Tachycardia,
        Tachypnea, StateDeath,
    }

    public class SEEventChange
    {
        public eEvent Event;
        public bool Active;
        public double SimTime_s;

        public SEEventChange(eEvent @event, bool active, double simTime_s)
        {
            Event = @event;
            Active = active;
            SimTime_s = simTime_s;
        }

        public override string ToString() => $"{Event} {(Active ? "on" : "off")} at {SimTime_s}s";
    }

    public interface IEventHandler
    {
        void HandleEvent(SEEventChange change);
    }
}
