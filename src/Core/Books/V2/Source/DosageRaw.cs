/*
 * Deserialized dosage row carrying a lazily cached content hash.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source {
    public class DosageRaw {
        [JsonProperty(PropertyName = "id")]
        public readonly int Id;
        [JsonProperty(PropertyName = "legacy_id")]
        public readonly string LegacyId;
        [JsonProperty(PropertyName = "name")]
        public readonly string Name;
        [JsonIgnore]
        private string _hash;
        /// <summary>
        /// Hashes "Dosage", the id and the name on first access and reuses the result; a null name
        /// adds nothing to the hashed string.
        /// </summary>
        [JsonIgnore]
        public string Hash => _hash ?? (_hash = Hash128.Compute($"Dosage{Id}{Name}").ToString());
    }
}
