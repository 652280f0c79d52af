/*
 * A measured value paired with its unit name, built either by JSON deserialization or from a unit
 * id resolved against a list of Unit records.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
    public class UnitData
    {
        [JsonProperty(PropertyName = "UnitName")]
        public readonly string UnitName;
        [JsonProperty(PropertyName = "Val")]
        public readonly string Val;

        /// <summary>
        /// The private parameterless constructor is marked for Newtonsoft.Json, so deserialization
        /// fills UnitName and Val directly and never calls the public constructor.
        /// </summary>
        [JsonConstructor] // для чтобы ничего не придумывала -- [JsonConstructor] и private
        private UnitData() { }

        public UnitData(int unitId, string value, List<Unit> units)
        {
            // Linear search where the first matching id wins; an unknown id logs an error and
            // leaves UnitName empty instead of throwing.
            var unit = units.FirstOrDefault(u => u.Id == unitId);
            if (unit == null)
            {
                Debug.LogError($"[{nameof(UnitData)}] Unit with id {unitId} not found");
                UnitName = string.Empty;
            }
            else
            {
                UnitName = unit.Name;
            }

            Val = value;
        }
        public override string ToString()
        {
            // A blank unit name drops the space, so Val "37.2" with UnitName "C" gives "37.2 C",
            // while an empty UnitName gives "37.2".
            var unit = string.IsNullOrWhiteSpace(UnitName) ? "" : $" {UnitName}";
            return $"{Val}{unit}";
        }
    }
}
