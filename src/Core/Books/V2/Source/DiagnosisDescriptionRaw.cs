/*
 * Deserialized diagnosis description row with a hash derived from its content.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source {
    public class DiagnosisDescriptionRaw {
        [JsonProperty(PropertyName = "id")]
        public readonly int Id;
        [JsonProperty(PropertyName = "legacy_id")]
        public readonly string LegacyId;
        [JsonProperty(PropertyName = "name")]
        public readonly string Name;
        [JsonIgnore]
        private string _hash;
        /// <summary>
        /// Computed on first read from "DiagnosisDescription", the id and the name (id 7 gives
        /// "DiagnosisDescription7" plus the name), then cached.
        /// </summary>
        [JsonIgnore]
        public string Hash => _hash ?? (_hash = Hash128.Compute($"DiagnosisDescription{Id}{Name}").ToString());
    }
}
