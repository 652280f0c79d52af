using Supyrb;

namespace Core.Signals
{
    /// <summary>
    /// True when the patient lies down (the orbit camera then allows the lying-pose moves), false
    /// when the patient sits or stands again.
    /// </summary>
    public class PatientLayDownSignal : Signal<bool> { }
}
