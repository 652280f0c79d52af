namespace Core.Common
{
    /// <summary>
    /// What a call to the program's backend functions needs: the endpoint, its key and the
    /// signed-in user's session ticket.
    /// </summary>
    public class ApiAccess
    {
        public readonly string Endpoint;
        public readonly string ApiKey;
        public readonly string SessionTicket;

        public ApiAccess(string endpoint, string apiKey, string sessionTicket = null)
        {
            Endpoint = endpoint;
            ApiKey = apiKey;
            SessionTicket = sessionTicket;
        }

        public override string ToString() => $"ApiAccess({Endpoint})";
    }
}
