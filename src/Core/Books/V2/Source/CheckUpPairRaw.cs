/*
 * Holds, as read from JSON, one array of checkup ids that form a pair.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class CheckUpPairRaw
    {
        [JsonProperty(PropertyName = "checkup_ids")]
        public int[] CheckUpIds { get; set; }
    }
}
