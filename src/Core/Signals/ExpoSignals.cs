/*
 * Boolean signals for requesting and reporting expo mode changes, plus a parameterless session
 * reset.
 */
using Supyrb;

namespace Core.Signals
{
    public class ToggleExpoModeSignal : Signal<bool> { }
    
    public class ExpoModeToggledSignal : Signal<bool> { }
    
    public class ResetExpoSessionSignal : Signal { }
}
