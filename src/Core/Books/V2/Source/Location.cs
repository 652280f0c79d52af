/*
 * JSON record pairing a location id with its name, read from the "location" key.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class Location
    {
        [JsonProperty(PropertyName = "id")]       public readonly int    Id;
        [JsonProperty(PropertyName = "location")] public readonly string LocationName;
    }
}
