/*
 * Parameterless signals for setting the safe area, setting up zoom and reporting zoom changes.
 */
using Supyrb;

namespace Core.Signals
{
    public class SetSafeAreaSignal : Signal { }
    
    public class SetupZoomSignal : Signal { }

    public class ZoomChangedSignal : Signal { }
}
