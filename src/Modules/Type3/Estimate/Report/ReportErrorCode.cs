namespace Modules.Type3.Estimate.Report
{
    /// <summary>
    /// Values of ReportAction.code, as its factory methods set them.
    /// </summary>
    public static class ReportErrorCode
    {
        public const int COMPLETED_WITH_ERROR = 1;
        public const int NO_COMPLETED = 2;
        public const int COMPLETED_WITH_TIME_ERROR = 3;
        public const int COMPLETED = 4;
    }
}
