/*
 * Holds one Atccs row from JSON with an optional parent id, plus a hash computed from its id and
 * name.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
    public class AtccsRaw
    {
        [JsonProperty(PropertyName = "id")]
        public readonly int Id;
        [JsonProperty(PropertyName = "parent_id")]
        public readonly int? ParentId;
        [JsonProperty(PropertyName = "name")]
        public readonly string Name;
        [JsonProperty(PropertyName = "code")]
        public readonly string Code;

        [JsonIgnore]
        private string _hash;
        [JsonIgnore]
        public string Hash => _hash ??= Hash128.Compute($"Atccs{Id}{Name}").ToString();
    }
}
