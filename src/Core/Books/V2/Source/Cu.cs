/*
 * Holds one Cu row from JSON: a required id and name, optional parent, group and state ids,
 * nullable norm and default flags, text fields, contact point ids and two lists of raw unit data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class Cu
    {
        /// <summary>
        /// Id and Name are Required.Always, so Json.NET throws if either is missing or null; every
        /// other field stays null when it is absent.
        /// </summary>
        [JsonProperty(PropertyName = "id", Required = Required.Always)]
        public int Id;
        [JsonProperty(PropertyName = "parent_id")]
        public int? ParentId;
        [JsonProperty(PropertyName = "group_id")]
        public int? GroupId;
        [JsonProperty(PropertyName = "state_id")]
        public int? StateId;
        [JsonProperty(PropertyName = "is_norm")]
        public bool? IsNorm;
        [JsonProperty(PropertyName = "is_default")]
        public bool? IsDefault;
        [JsonProperty(PropertyName = "preview")]
        public string Preview;
        [JsonProperty(PropertyName = "contact_point_ids")]
        public List<int> ContactPointIds;
        [JsonProperty(PropertyName = "name", Required = Required.Always)]
        public string Name;
        [JsonProperty(PropertyName = "description")]
        public string Description;
        [JsonProperty(PropertyName = "details")]
        public string Details;
        [JsonProperty(PropertyName = "critical_error_message")]
        public string CriticalErrorMessage;
        [JsonProperty(PropertyName = "unit_data_reference_v2")]
        public List<UnitDataReferenceV2Raw> UnitDataReferenceV2;
        [JsonProperty(PropertyName = "unit_data_v2")]
        public List<UnitDataV2Raw> UnitDataV2;
    }
}
