/*
 * Holds one course group from JSON: its id, an optional parent id, a name and the lesson or case
 * items it contains.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class CourseGroupDataRaw
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "parent_id")]
        public int? ParentId { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "items")]
        public List<CourseItemDataRaw> Items { get; set; }
    }
}
