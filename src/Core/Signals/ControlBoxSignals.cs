/*
 * Two boolean signals toggle the cursor and the cursor block. Each has static Get and Send
 * helpers, so callers can dispatch without fetching the instance themselves.
 */
using Supyrb;

namespace Core.Signals
{
    public class ToggleCursorSignal : Signal<bool>
    {
        public static ToggleCursorSignal Get() => Supyrb.Signals.Get<ToggleCursorSignal>();
        public static void Send(bool value) => Get().Dispatch(value);
    }
    
    public class ToggleCursorBlockSignal : Signal<bool>
    {
        public static ToggleCursorBlockSignal Get() => Supyrb.Signals.Get<ToggleCursorBlockSignal>();
        public static void Send(bool value) => Get().Dispatch(value);
    }
}
