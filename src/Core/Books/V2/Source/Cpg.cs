/*
 * Holds an id and a name read from JSON.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class Cpg
    {
        [JsonProperty(PropertyName = "id")]
        public int Id;
        [JsonProperty(PropertyName = "name")]
        public string Name;
    }
}
