/*
 * Contract for receiving a check-table category with its data, and for finishing.
 */
namespace Core.Diagnostic.Data.AiChat
{
    public interface IReportCheckTableExecutor
    {
        void OnReportCheckTableProcessorSuccess(int category, string data);
        void Finish();
    }
}
