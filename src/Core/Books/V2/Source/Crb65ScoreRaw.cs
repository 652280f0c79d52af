/*
 * Holds one Crb65 score row from JSON and implements ITreatmentSingleAnswer. It shows its score
 * value as text, and its hash is computed once from its id and score, then cached.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
    public class Crb65ScoreRaw : ITreatmentSingleAnswer
    {
        [JsonProperty(PropertyName = "id")]
        public readonly int Id;
        [JsonProperty(PropertyName = "legacy_id")]
        public readonly string LegacyId;
        [JsonProperty(PropertyName = "score_value")]
        public readonly int ScoreValue;

        [JsonIgnore]
        private string _hash;
        [JsonIgnore]
        public string Hash => _hash ??= Hash128.Compute($"Crb65Score{Id}{ScoreValue}").ToString();
        [JsonIgnore]
        public string DisplayText => ScoreValue.ToString();
    }
}
