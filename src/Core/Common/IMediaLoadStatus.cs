namespace Core.Common
{
    /// <summary>
    /// The outcome of loading a case's media: a FailedLoadStatus or a SuccessMediaLoadStatus.
    /// </summary>
    public interface IMediaLoadStatus
    {
    }
}
