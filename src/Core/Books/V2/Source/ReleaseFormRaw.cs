using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
    /// <summary>
    /// Dosage form entry; IsDefault marks the preselected form.
    /// </summary>
    public class ReleaseFormRaw
    {
        [JsonProperty(PropertyName = "id")] public readonly int Id;
        [JsonProperty(PropertyName = "legacy_id")] public readonly string LegacyId;
        [JsonProperty(PropertyName = "name")] public readonly string Name;
        [JsonProperty(PropertyName = "is_default")] public readonly bool IsDefault;


        /// <summary>
        /// Хеш объекта ReleaseForm полученный с помощью <see cref="Id"/>,
        /// <see cref="Name"/> по алгоритму <see cref="Hash128.Compute(string)"/>
        ///
        /// Храним в строковом виде,так как <see cref="Hash128"/> не сериализуется,
        /// а при использовании в <see cref="object"/> как ключя словаря или в
        /// <see cref="System.Collections.Generic.HashSet{T}"/> приводит к каждый раз
        /// новому вызову <see cref="ToString()"/>, что приводить к выделению памяти.
        /// </summary>
        [JsonIgnore] private string _hash;
        /// <summary>
        /// Cached after first read; the "ReleaseForm" prefix separates it from other books, and
        /// IsDefault does not affect it.
        /// </summary>
        [JsonIgnore]
        public string Hash => _hash ??= Hash128
                                        .Compute($"ReleaseForm{Id}{Name}").ToString();
    }
}
