using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
    /// <summary>
    /// Taking method entry; IsDefault marks the preselected method.
    /// </summary>
    public class TakingMethodRaw
    {
        [JsonProperty(PropertyName = "id")] public readonly int Id;
        [JsonProperty(PropertyName = "legacy_id")] public readonly string LegacyId;
        [JsonProperty(PropertyName = "is_default")] public readonly bool IsDefault;
        [JsonProperty(PropertyName = "name")] public readonly string Name;


        /// <summary>
        /// Хеш объекта TakingMethod полученный с помощью <see cref="Id"/>,
        /// <see cref="Name"/> по алгоритму <see cref="Hash128.Compute(string)"/>
        ///
        /// Храним в строковом виде,так как <see cref="Hash128"/> не сериализуется,
        /// а при использовании в <see cref="object"/> как ключя словаря или в
        /// <see cref="System.Collections.Generic.HashSet{T}"/> приводит к каждый раз
        /// новому вызову <see cref="ToString()"/>, что приводить к выделению памяти.
        /// </summary>
        [JsonIgnore] private string _hash;
        /// <summary>
        /// Cached after first read; IsDefault and LegacyId are not hashed.
        /// </summary>
        [JsonIgnore]
        public string Hash => _hash ??= Hash128
                                        .Compute($"TakingMethod{Id}{Name}").ToString();
    }

}
