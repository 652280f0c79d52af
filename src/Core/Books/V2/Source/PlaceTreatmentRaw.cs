using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
    /// <summary>
    /// Place of treatment offered as a single-choice answer.
    /// </summary>
    public class PlaceTreatmentRaw: ITreatmentSingleAnswer
    {
        [JsonProperty(PropertyName = "id")] public readonly int Id;
        [JsonProperty(PropertyName = "name")] public readonly string Name;

        [JsonProperty(PropertyName = "legacy_id")] public readonly string LegacyId;
        
        /// <summary>
        /// Хеш объекта PlaceTreatment полученный с помощью <see cref="Id"/>,
        /// <see cref="Name"/> по алгоритму <see cref="Hash128.Compute(string)"/>
        /// Храним в строковом виде,так как <see cref="Hash128"/> не сериализуется,
        /// а при использовании в <see cref="object"/> как ключя словаря или в
        /// <see cref="System.Collections.Generic.HashSet{T}"/> приводит к каждый раз
        /// новому вызову <see cref="ToString()"/>, что приводить к выделению памяти.
        /// </summary>
        [JsonIgnore] private string _hash;
        /// <summary>
        /// Cached after first read; the "PlaceTreatment" prefix keeps it apart from
        /// PlaceTreatmentTalvetec hashes with the same id and name.
        /// </summary>
        [JsonIgnore]
        public string Hash => _hash ??= Hash128
                                        .Compute($"PlaceTreatment{Id}{Name}").ToString();
        /// <summary>
        /// Shown text is the name alone.
        /// </summary>
        [JsonIgnore] public string DisplayText => Name;
    }
}
