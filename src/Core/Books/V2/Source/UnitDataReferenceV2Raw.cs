/*
 * Raw JSON reference range: unit type and unit ids plus male and female min, max and norm values
 * as strings. Every key is Required.Always, so Newtonsoft.Json throws during deserialization when
 * any key is missing or null.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class UnitDataReferenceV2Raw
    {
        [JsonProperty(PropertyName = "unit_type_id", Required = Required.Always)]
        public int UnitTypeId;
        
        /// <summary>
        /// UnitDataReference resolves this id against its unit list to get the stored UnitName.
        /// </summary>
        [JsonProperty(PropertyName = "unit_id", Required = Required.Always)]
        public int UnitId;
        
        /// <summary>
        /// Kept as strings and copied verbatim into UnitDataReference, where later range checks
        /// compare them as text.
        /// </summary>
        [JsonProperty(PropertyName = "male_max_val", Required = Required.Always)]
        public string MaleMaxVal;
        
        [JsonProperty(PropertyName = "male_min_val", Required = Required.Always)]
        public string MaleMinVal;
        
        [JsonProperty(PropertyName = "male_norm_val", Required = Required.Always)]
        public string MaleNormVal;
        
        [JsonProperty(PropertyName = "female_max_val", Required = Required.Always)]
        public string FemaleMaxVal;
        
        [JsonProperty(PropertyName = "female_min_val", Required = Required.Always)]
        public string FemaleMinVal;
        
        [JsonProperty(PropertyName = "female_norm_val", Required = Required.Always)]
        public string FemaleNormVal;
    }
}
