namespace Core.Common
{
    /// <summary>
    /// The outcome of loading a scene and model: a FailedLoadStatus or a SuccessModelLoadStatus.
    /// </summary>
    public interface IModelLoadStatus
    {
    }
}
