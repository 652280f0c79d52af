/*
 * Patient state case from JSON: a numeric id with a state string.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class PatientStateCaseRaw
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        
        [JsonProperty(PropertyName = "state")]
        public string State { get; set; }
    }
}
