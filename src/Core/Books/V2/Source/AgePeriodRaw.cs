/*
 * Holds one age period row read from JSON by Json.NET: an id and a name, the ages where the period
 * begins and ends, a gender id and a contact point category.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class AgePeriodRaw
    {
        [JsonProperty(PropertyName = "id")]
        public readonly int Id;
        [JsonProperty(PropertyName = "name")]
        public readonly string Name;
        [JsonProperty(PropertyName = "age_begin")]
        public readonly int AgeBegin;
        [JsonProperty(PropertyName = "age_end")]
        public readonly int AgeEnd;
        [JsonProperty(PropertyName = "gender_id")]
        public readonly int GenderId;
        [JsonProperty(PropertyName = "contact_point_category")]
        public readonly int ContactPointCategory;
    }
}
