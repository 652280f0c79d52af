// Stands in for the PlayFab SDK's entity key: a plain stand-in written from this program's callers.
// One class serves both the client and the data models, as the callers import both namespaces.
namespace PlayFab.DataModels
{
    public class EntityKey
    {
        public string Id;
        public string Type;
    }
}
