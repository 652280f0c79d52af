/*
 * JSON list item carrying only a numeric id.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class SelectorListItem
    {
        [JsonProperty(PropertyName = "id")] public int Id;
    }
}
