/*
 * Deserialization models for a list of content packs under the "Packs" key. Each pack lists the
 * scenario, course, flashcard bundle and complex course IDs it includes, plus raw string flags
 * that read-only properties turn into usable values.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Core.Books
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    public class CallarixPacks
    {
        [JsonProperty("Packs")] public List<CallarixPack> Packs;
    }

    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    public class CallarixPack
    {
        [JsonProperty("name")] public string Name;
        [JsonProperty("scenarios_ids")] public List<string> ScenariosIds;
        [JsonProperty("courses_ids")] public List<string> CoursesIds;
        [JsonProperty("flashcard_bundles_ids")] public List<int> FlashCardBundlesIds;
        [JsonProperty("complex_courses_ids")] public List<int> ComplexCoursesIds;
        [JsonProperty("languages")] private string[] _languages;
        [JsonProperty("mannequin")] private string _mannequin;
        [JsonProperty("multiplayer")] private string _multiplayer;
        [JsonProperty("llm")] public string _llm;
        
        /// <summary>
        /// A null or empty language array is reported as the single entry "ALL".
        /// </summary>
        public string[] Languages => _languages is not {Length: > 0} ? new[]{"ALL"} : _languages;
        /// <summary>
        /// Only the exact string "1" enables the flag; "0", "true" or null leave it off.
        /// </summary>
        [JsonIgnore] public bool AllowMannequin => _mannequin == "1";
        [JsonIgnore] public bool AllowMultiplayer => _multiplayer == "1";
        /// <summary>
        /// A missing or non-numeric llm value gives 0, so "2" gives 2 and "x" gives 0.
        /// </summary>
        [JsonIgnore] public int LlmModel => int.TryParse(_llm, out var result) ? result : 0;
    }
}
