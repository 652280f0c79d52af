/*
 * JSON unit record holding an id and its display name.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class Unit
    {
        [JsonProperty(PropertyName = "id")] public int Id;
        [JsonProperty(PropertyName = "name")] public string Name;
    }
}
