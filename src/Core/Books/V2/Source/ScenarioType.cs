/*
 * Maps a record id to its numeric "scenario_type" value.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class ScenarioType
    {
        [JsonProperty(PropertyName = "id")]            public int Id;
        [JsonProperty(PropertyName = "scenario_type")] public int Type;
    }
}
