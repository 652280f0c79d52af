using Supyrb;

namespace Core.Signals
{
    /// <summary>
    /// The block toggle is a separate channel from the cursor visibility toggle.
    /// </summary>
    public class ToggleCursorSignal : Signal<bool> { }
    
    public class ToggleCursorBlockSignal : Signal<bool> { }
}
