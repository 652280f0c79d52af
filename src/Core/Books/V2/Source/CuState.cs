/*
 * Holds one state entry from JSON: an id and its state text.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class CuState
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "state")]
        public string State { get; set; }
    }
}
