namespace Core.Common
{
    /// <summary>
    /// Gives the backend access of the signed-in session, once there is one.
    /// </summary>
    public interface IApiAccessProvider
    {
        bool Ready { get; }
        bool LoggedIn { get; }
        Opt<ApiAccess> GetApiAccess();
    }
}
