/*
 * Source link and name read from JSON into private fields, with public getters applying fallbacks.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class SelectorDataSource
    {
        [JsonProperty(PropertyName = "link")]
        private readonly string _link;

        [JsonIgnore] 
        public const string EmptyLink = "_";

        [JsonIgnore] 
        public string Link => _link ?? EmptyLink;

        [JsonProperty(PropertyName = "name")]
        private readonly string _name;

        /// <summary>
        /// Falls back to TextData.Get(697) on every read; the fallback is not stored.
        /// </summary>
        [JsonIgnore]
        public string Name => _name ?? TextData.Get(697);
    }
}
