using Supyrb;

namespace Core.Signals
{
    public class NotAutonomousSignal : Signal { }
    
    /// <summary>
    /// The enum order sets the underlying ints; Syncing is 0 and therefore the default.
    /// </summary>
    public class OlympiadStateChangedSignal : Signal<OlympiadStateChangedSignal.Status>
    {
        public enum Status
        {
            Syncing,
            Disabled,
            NotStarted,
            Started,
            Ended,
            Standby,
            Running,

            // Other names the program uses: a sync in flight, no olympiad running (the account
            // may be used), and the closing sync once an olympiad has ended.
            Pending = Syncing,
            Finished = NotStarted,
            Finishing = Ended
        }
    }
    
    public class OlympiadOpenRegistrationSignal : Signal { }
    
    /// <summary>
    /// Carries two strings and an int whose meaning is set only by sender and listener.
    /// </summary>
    public class OlympiadReportGenerateSignal : Signal<string, int, string>
    {
        public static OlympiadReportGenerateSignal Get() => Supyrb.Signals.Get<OlympiadReportGenerateSignal>();
        public static void Send(string scenarioId, int score, string path) => Get().Dispatch(scenarioId, score, path);
    }
}
