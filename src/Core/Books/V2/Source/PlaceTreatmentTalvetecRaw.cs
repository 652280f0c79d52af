using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
    /// <summary>
    /// Place of treatment for the Talvetec variant, used as a single-choice answer.
    /// </summary>
    public class PlaceTreatmentTalvetecRaw : ITreatmentSingleAnswer
    {
        [JsonProperty(PropertyName = "id")] public readonly int Id;
        [JsonProperty(PropertyName = "legacy_id")] public readonly string LegacyId;
        [JsonProperty(PropertyName = "name")] public readonly string Name;


        /// <summary>
        /// Хеш объекта PlaceTreatmentTalvetec полученный с помощью <see cref="Id"/>,
        /// <see cref="Name"/> по алгоритму <see cref="Hash128.Compute(string)"/>
        /// Храним в строковом виде,так как <see cref="Hash128"/> не сериализуется,
        /// а при использовании в <see cref="object"/> как ключя словаря или в
        /// <see cref="System.Collections.Generic.HashSet{T}"/> приводит к каждый раз
        /// новому вызову <see cref="ToString()"/>, что приводить к выделению памяти.
        /// </summary>
        [JsonIgnore] private string _hash;
        /// <summary>
        /// Prefix "PlaceTreatmentTalvetec" differs from PlaceTreatmentRaw, so equal id and name
        /// still give different hashes; the value is cached after first read.
        /// </summary>
        [JsonIgnore]
        public string Hash => _hash ??= Hash128
                                        .Compute($"PlaceTreatmentTalvetec{Id}{Name}")
                                        .ToString();
        /// <summary>
        /// Shown text is the name alone.
        /// </summary>
        [JsonIgnore] public string DisplayText => Name;
    }
}
