/*
 * Outcome of an instrumental research item; its default value is None.
 */
using Core.Diagnostic.Report;

namespace Core.Diagnostic.Report
{
    public enum InstrumentalAnswerStatus
    {
        None,
        DoneAndCorrect,
        NotDone,
        DoneWithError,
        Overappointed
    }
}
