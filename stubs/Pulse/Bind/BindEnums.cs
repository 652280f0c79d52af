// Stands in for enums of namespace pulse.cdm.bind that the program's bind folder uses but doesn't
// hold; a plain stand-in written from this program's callers (the zero values are the defaults
// the callers test against).
namespace pulse.cdm.bind
{
    public enum eSide { Left = 0, Right = 1 }
    public enum eGate { Open = 0, Closed = 1 }
    public enum eSwitch { Off = 0, On = 1, NullSwitch = 2 }
    public enum eDefaultType { Model = 0, Zero = 1 }
    public enum eDriverWaveform { NullDriverWaveform = 0, Square = 1, Ramp = 2, Sinusoidal = 3 }
    public enum eBreathState { NoBreath = 0, Inhale = 1, Exhale = 2 }
}
