using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
    /// <summary>
    /// Reference-book entry of a diagnosis code; readonly fields are filled by Json.NET on
    /// deserialization, not by code.
    /// </summary>
    public class Icd10Raw
    {
        [JsonProperty(PropertyName = "id")] public readonly int Id;
        [JsonProperty(PropertyName = "code")] public readonly string Code;
        [JsonProperty(PropertyName = "name")] public readonly string Name;
        
        /// <summary>
        /// Хеш объекта Icd10 полученный с помощью <see cref="Id"/>,
        /// <see cref="Code"/>, <see cref="Name"/> по алгоритму <see cref="Hash128.Compute(string)"/>
        ///
        /// Храним в строковом виде,так как <see cref="Hash128"/> не сериализуется,
        /// а при использовании в <see cref="object"/> как ключя словаря или в
        /// <see cref="System.Collections.Generic.HashSet{T}"/> приводит к каждый раз новому вызову <see cref="ToString"/>,
        /// что приводить к выделению памяти.
        /// </summary>
        [JsonIgnore] private string _hash;
        /// <summary>
        /// Computed once on first read and cached; the "Icd10" prefix keeps hashes apart from other
        /// books whose id and name text match.
        /// </summary>
        [JsonIgnore]
        public string Hash => _hash ??= Hash128
                                        .Compute($"Icd10{Id}{Code}{Name}").ToString();

        /// <summary>
        /// Joined with one space, so a null Code yields a leading space before Name.
        /// </summary>
        public string DisplayString => Code + " " + Name;
    }
}
