/*
 * Lesson list entry read from JSON: its location, development status and classification ids,
 * texts, sources and a minimum version.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class LessonSelectorDataRaw
    {
        [JsonProperty(PropertyName = "id")]                    public int    Id;
        [JsonProperty(PropertyName = "location_id")]           public int    LocationId;
        [JsonProperty(PropertyName = "development_status_id")] public int    DevelopmentStatusId;
        /// <summary>
        /// Each id array stays null when its key is absent from the JSON, so callers should not
        /// assume an empty array.
        /// </summary>
        [JsonProperty(PropertyName = "specialization_ids")]    public int[]  SpecializationIds;
        [JsonProperty(PropertyName = "competence_ids")]        public int[]  CompetenceIds;
        [JsonProperty(PropertyName = "skill_ids")]             public int[]  SkillIds;
        [JsonProperty(PropertyName = "name")]                  public string Name;
        [JsonProperty(PropertyName = "description")]           public string Description;
        /// <summary>
        /// Each source falls back to the link "_" and a localized name when its own fields are
        /// missing.
        /// </summary>
        [JsonProperty(PropertyName = "sources")]               public SelectorDataSource[] Sources;
        /// <summary>
        /// Kept as raw text; nothing here parses or compares versions.
        /// </summary>
        [JsonProperty(PropertyName = "min_version")]           public string MinVersion;
    }
}
