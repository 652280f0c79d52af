/*
 * Declares clock and timer channels: start clock, start timer, pause and resume carry no payload,
 * while a countdown carries its length and a callback for string updates.
 */
using System;
using Supyrb;

namespace Core.Signals
{
    public class StartClockSignal : Signal
    {
        public static StartClockSignal Get() => Supyrb.Signals.Get<StartClockSignal>();
        public static void Send() => Get().Dispatch();
    }
    
    public class StartTimerSignal : Signal
    {
        public static StartTimerSignal Get() => Supyrb.Signals.Get<StartTimerSignal>();
        public static void Send() => Get().Dispatch();
    }

    /// <summary>
    /// The Action receives string updates while the countdown runs.
    /// </summary>
    public class StartCountdownSignal : Signal<TimeSpan, Action<string>> { }

    /// <summary>
    /// Pause and resume are two payload-free channels rather than one bool toggle.
    /// </summary>
    public class PauseClockSignal : Signal { }
    
    public class ResumeClockSignal : Signal { }
}
