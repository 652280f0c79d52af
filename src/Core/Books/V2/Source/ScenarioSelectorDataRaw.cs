/*
 * Scenario list entry read from JSON. It carries ids for the check table, location, status, type,
 * territory, patient and parent, plus classification arrays, display texts, sources and tags.
 * Nullable ints mark optional links, and arrays and strings stay null when their keys are absent.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class ScenarioSelectorDataRaw
    {
        [JsonProperty(PropertyName = "id")] public int Id;
        [JsonProperty(PropertyName = "check_table_id")] public int? CheckTableId;
        /// <summary>
        /// Null when the key is absent; the unit of the limit is not fixed here.
        /// </summary>
        [JsonProperty(PropertyName = "time_limit")] public int? TimeLimit;
        /// <summary>
        /// Kept as raw text; nothing here parses it.
        /// </summary>
        [JsonProperty(PropertyName = "min_version")] public string MinVersion;
        /// <summary>
        /// Stored as an int, unlike IsCanUseMultiplayer below, which is a bool; callers decide what
        /// each value means.
        /// </summary>
        [JsonProperty(PropertyName = "is_can_use_mannequin")]
        public int MannequinValue;
        
        [JsonProperty(PropertyName = "is_can_use_multiplayer")]
        public bool IsCanUseMultiplayer;

        [JsonProperty(PropertyName = "location_id")]
        public int LocationId;
        [JsonProperty(PropertyName = "development_status_id")]
        public int DevelopmentStatusId;
        [JsonProperty(PropertyName = "scenario_type_id")]
        public int ScenarioTypeId;
        [JsonProperty(PropertyName = "territory_id")]
        public int? TerritoryId;
        [JsonProperty(PropertyName = "specialization_ids")]
        public int[] SpecializationIds;
        [JsonProperty(PropertyName = "competence_ids")]
        public int[] CompetenceIds;
        [JsonProperty(PropertyName = "skill_ids")]
        public int[] SkillIds;
        [JsonProperty(PropertyName = "patient_id")]
        public int? PatientId;
        /// <summary>
        /// A string id kept apart from the numeric PatientId; either one can be set or absent
        /// independently.
        /// </summary>
        [JsonProperty(PropertyName = "dm_patient_id")]
        public string DmPatientId;
        [JsonProperty(PropertyName = "parent_id")]
        public int? ParentId;

        [JsonProperty(PropertyName = "name")]
        public string Name;
        [JsonProperty(PropertyName = "briefing")]
        public string Briefing;
        [JsonProperty(PropertyName = "complaint")]
        public string Complaint;
        [JsonProperty(PropertyName = "description")]
        public string Description;

        /// <summary>
        /// Each source falls back to the link "_" and a localized name when its own fields are
        /// missing.
        /// </summary>
        [JsonProperty(PropertyName = "sources")]
        public SelectorDataSource[] Sources;
        
        [JsonProperty(PropertyName = "tags")]
        public string[] Tags;
    }
}
