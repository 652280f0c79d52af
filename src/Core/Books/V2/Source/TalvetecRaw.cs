using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
    /// <summary>
    /// Talvetec score answer; identified by its score, not a name.
    /// </summary>
    public class TalvetecRaw : ITreatmentSingleAnswer
    {
        [JsonProperty(PropertyName = "id")] public readonly int Id;
        [JsonProperty(PropertyName = "legacy_id")] public readonly string LegacyId;
        [JsonProperty(PropertyName = "score_value")] public readonly int ScoreValue;


        /// <summary>
        /// Хеш объекта Talvetec полученный с помощью <see cref="Id"/>,
        /// <see cref="ScoreValue"/> по алгоритму <see cref="Hash128.Compute(string)"/>
        /// Храним в строковом виде,так как <see cref="Hash128"/> не сериализуется,
        /// а при использовании в <see cref="object"/> как ключя словаря или в
        /// <see cref="System.Collections.Generic.HashSet{T}"/> приводит к каждый раз новому вызову <see cref="ToString()"/>,
        /// что приводить к выделению памяти.
        /// </summary>
        [JsonIgnore] private string _hash;
        /// <summary>
        /// Built from Id and ScoreValue; the "Talvetec" prefix separates it from other books.
        /// </summary>
        [JsonIgnore]
        public string Hash => _hash ??= Hash128
                                        .Compute($"Talvetec{Id}{ScoreValue}").ToString();
        /// <summary>
        /// Shown text is the score number.
        /// </summary>
        [JsonIgnore] public string DisplayText => ScoreValue.ToString();
    }
}
