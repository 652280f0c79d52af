/*
 * Unit type record from JSON, with constant id 1 marking the default type.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class UnitType
    {
        [JsonProperty(PropertyName = "id")] 
        public int Id;
        
        [JsonProperty(PropertyName = "name")] 
        public string Name;
        
        /// <summary>
        /// SI
        /// </summary>
        [JsonIgnore]
        public const int DefaultUnitTypeId = 1;
    }
}
