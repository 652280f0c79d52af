/*
 * Patient record read from JSON: identity, age, height and weight measurements, a points offset,
 * and links to age period and race by id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class PatientRaw
    {
        [JsonProperty(PropertyName = "id")]            public readonly int Id;
        [JsonProperty(PropertyName = "age")]           public readonly int Age;
        /// <summary>
        /// Each entry holds a unit type id, a unit id and an indicator string, all required keys;
        /// an absent height_v3 or weight_v3 key leaves that list null.
        /// </summary>
        [JsonProperty(PropertyName = "height_v3")]     public readonly List<UnitDataV2Raw> HeightV3;
        [JsonProperty(PropertyName = "weight_v3")]     public readonly List<UnitDataV2Raw> WeightV3;
        [JsonProperty(PropertyName = "points_offset")] public readonly int PointsOffset;
        
        /// <summary>
        /// AgePeriodId and RaceId default to 0 when their keys are missing, since they are plain
        /// ints.
        /// </summary>
        [JsonProperty(PropertyName = "age_period_id")] public readonly int AgePeriodId;
        [JsonProperty(PropertyName = "race_id")]       public readonly int RaceId;
        [JsonProperty(PropertyName = "first_name")]    public readonly string FirstName;
        [JsonProperty(PropertyName = "last_name")]     public readonly string LastName;
        
        /// <summary>
        /// BMI arrives as a stored float; nothing here derives it from height or weight.
        /// </summary>
        [JsonProperty(PropertyName = "bmi")] 
        public readonly float BMI;
    }
}
