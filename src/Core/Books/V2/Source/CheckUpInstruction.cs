/*
 * Holds one checkup instruction from JSON: an id and two integer values, is_case_norm and
 * is_case_option, kept as the numbers they are in the source.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class CheckUpInstruction
    {
        [JsonProperty(PropertyName = "id")]
        public readonly int Id;
        [JsonProperty(PropertyName = "is_case_norm")]
        public readonly int IsCaseNorm;
        [JsonProperty(PropertyName = "is_case_option")]
        public readonly int IsCaseOption;
    }
}
