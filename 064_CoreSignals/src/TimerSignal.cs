using System;
using Supyrb;

namespace Core.Signals
{
    public class StartClockSignal : Signal { }
    
    public class StartTimerSignal : Signal { }

    /// <summary>
    /// The Action receives string updates while the countdown runs.
    /// </summary>
    public class StartCountdownSignal : Signal<TimeSpan, Action<string>> { }

    public class PauseClockSignal : Signal { }
    
    public class ResumeClockSignal : Signal { }
}
