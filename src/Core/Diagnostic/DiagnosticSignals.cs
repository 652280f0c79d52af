/*
 * Declares two nested Signal<bool> types, each sent with one bool payload.
 */
using Supyrb;

namespace Core.Diagnostic
{
    public class DiagnosticSignals
    {
        public class ToggleLivepalpPalpationSignal : Signal<bool>
        {
        }

        public class ToggleLivepalpAuscultationSignal : Signal<bool>
        {
        }
    }
}
