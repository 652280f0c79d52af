namespace Core.Common
{
    /// <summary>
    /// The outcome of launching a case: a FailedLoadStatus or a SuccessCaseLoadStatus.
    /// </summary>
    public interface ICaseLoadStatus
    {
    }
}
