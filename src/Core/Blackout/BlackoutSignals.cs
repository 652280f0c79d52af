using System.Threading;

namespace Core.Blackout
{
    public class BlackoutSignals
    {
        /// <summary>
        /// Signals only ever go from false to true; nothing resets them.
        /// </summary>
        public bool OperationSignal { get; private set; }
        public bool HideSignal { get; private set; }

        public CancellationToken token;

        public void FireOperation() => OperationSignal = true;
        public void FireHide() => HideSignal = true;

        /// <summary>
        /// Both signals start set, so a caller whose call started no fade of its own proceeds at once.
        /// </summary>
        public static BlackoutSignals Empty(CancellationToken token)
        {
            return new BlackoutSignals()
            {
                token = token,
                OperationSignal = true,
                HideSignal = true
            };
        }
    }
}
