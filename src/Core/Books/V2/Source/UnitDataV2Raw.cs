/*
 * Raw measurement holding a unit type id, a unit id and indicator text; each key must be present
 * and non-null, or deserialization throws.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class UnitDataV2Raw
    {
        [JsonProperty(PropertyName = "unit_type_id", Required = Required.Always)]
        public int UnitTypeId;
        
        [JsonProperty(PropertyName = "unit_id", Required = Required.Always)]
        public int UnitId;
        
        [JsonProperty(PropertyName = "indicator", Required = Required.Always)]
        public string Indicator;
    }
}
