namespace Core.Common
{
    /// <summary>
    /// The name of the current user, as shown in reports.
    /// </summary>
    public interface IUserNameProvider
    {
        string UserName { get; }
    }
}
