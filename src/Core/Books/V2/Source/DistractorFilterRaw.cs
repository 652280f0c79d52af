/*
 * JSON row for a distractor filter, mapping snake_case keys onto an id, a name and a list of
 * checkup ids.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source {
    public class DistractorFilterRaw {
        [JsonProperty(PropertyName = "id")]
        public readonly int Id;
        [JsonProperty(PropertyName = "name")]
        public readonly string Name;
        [JsonProperty(PropertyName = "checkup_ids")]
        public readonly int[] CheckupIds;
    }
}
