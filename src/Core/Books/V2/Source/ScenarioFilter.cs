/*
 * JSON record holding a scenario filter id and its name.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class ScenarioFilter
    {
        [JsonProperty(PropertyName = "id")]   public readonly int Id;
        [JsonProperty(PropertyName = "name")] public readonly string Name;
    }
}
