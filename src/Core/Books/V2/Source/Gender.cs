/*
 * JSON row for a gender entry with an id, a separate integer value and a name.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source {
    public class Gender {
        [JsonProperty(PropertyName = "id")]
        public readonly int Id;
        [JsonProperty(PropertyName = "value")]
        public readonly int Value;
        [JsonProperty(PropertyName = "name")]
        public readonly string Name;
    }
}
