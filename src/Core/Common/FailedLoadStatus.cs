namespace Core.Common
{
    /// <summary>
    /// A failed load of a case, its media or its model: why it failed and a message for the log.
    /// </summary>
    public class FailedLoadStatus : ICaseLoadStatus, IMediaLoadStatus, IModelLoadStatus
    {
        public enum ErrorType
        {
            EMPTY,
            None,
            GENERAL,
            Other,
            Message,
            Exception,
            Local,
            Abort,
            Aborted,
            Cancel,
            Cancelled,
            CancelledByUser,
            UserCanceled,
            OperationCanceled,
            UserStopped,
            UserRestart,
            Timeout,
            NoInternet,
            WEB_503,
            AssetNotFound,
            AudioPlayback,
            CorruptedData,
            EdiStatusError,
            InvalidCaseData,
            InvalidData,
            LoadFailed,
            MediaLoadError,
            MediaLoadingError,
            MissingAttributes,
            MissingDependency,
            PatientLoadError,
            ProcessingError,
            RuntimeDataLoadingError,
        }

        // Text shown when a load was stopped by the user; callers do not warn with it.
        private const int StoppedTextCode = 355;

        public readonly string debugMessage;
        public readonly ErrorType errorType;

        public FailedLoadStatus(string debugMessage, ErrorType errorType = ErrorType.GENERAL)
        {
            this.debugMessage = debugMessage;
            this.errorType = errorType;
        }

        public bool IsStoppedByUser => errorType is ErrorType.Abort or ErrorType.Aborted or ErrorType.Cancel
            or ErrorType.Cancelled or ErrorType.CancelledByUser or ErrorType.UserCanceled
            or ErrorType.OperationCanceled or ErrorType.UserStopped or ErrorType.UserRestart;

        /// <summary>
        /// The text id of the message to show the user, if the failure has one.
        /// </summary>
        public Opt<int> GetTextDataCodeForDisplayMessage() =>
            IsStoppedByUser ? Opt<int>.Some(StoppedTextCode) : Opt<int>.None();

        public override string ToString() => $"Load failed ({errorType}): {debugMessage}";
    }
}
