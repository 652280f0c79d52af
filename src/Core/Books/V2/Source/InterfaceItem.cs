/*
 * JSON record with an id and a name, both read-only after deserialization.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class InterfaceItem
    {
        [JsonProperty(PropertyName = "id")] public readonly int Id;
        [JsonProperty(PropertyName = "name")] public readonly string Name;
    }
}
