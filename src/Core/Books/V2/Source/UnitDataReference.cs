/*
 * Display-ready reference range for a measurement: the unit resolved to its name, plus male and
 * female min, max and norm strings. Newtonsoft.Json builds it through the private constructor. It
 * can also be built from a UnitDataReferenceV2Raw and a unit list, which swaps the numeric unit id
 * for the unit's name.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
    public class UnitDataReference
    {
        [JsonProperty(PropertyName = "UnitName")]    public readonly string UnitName;
        [JsonProperty(PropertyName = "MaleMaxVal")]  public readonly string MaleMaxVal;
        [JsonProperty(PropertyName = "MaleMinVal")]  public readonly string MaleMinVal;
        [JsonProperty(PropertyName = "MaleNormVal")] public readonly string MaleNormVal;
        [JsonProperty(PropertyName = "FemaleMaxVal")] public readonly string FemaleMaxVal;
        [JsonProperty(PropertyName = "FemaleMinVal")] public readonly string FemaleMinVal;
        [JsonProperty(PropertyName = "FemaleNormVal")] public readonly string FemaleNormVal;

        /// <summary>
        /// Marked for Newtonsoft.Json so deserialization fills the fields directly instead of
        /// choosing the public constructor.
        /// </summary>
        [JsonConstructor]
        private UnitDataReference() { }

        public UnitDataReference(UnitDataReferenceV2Raw raw, List<Unit> units)
        {
            // Linear search where the first matching id wins. An unknown id logs an error and
            // leaves UnitName empty, and the range strings are still copied.
            Unit unit = units.FirstOrDefault(u => u.Id == raw.UnitId);
            if (unit == null)
            {
                Debug.LogError($"[{nameof(UnitDataReference)}] Unit with id {raw.UnitId} not found");
                UnitName = string.Empty;
            }
            else
            {
                UnitName = unit.Name;
            }

            // Range values are copied as text, with no parsing and no check that min is not above
            // max.
            MaleMaxVal = raw.MaleMaxVal;
            MaleMinVal = raw.MaleMinVal;
            MaleNormVal = raw.MaleNormVal;
            FemaleMaxVal = raw.FemaleMaxVal;
            FemaleMinVal = raw.FemaleMinVal;
            FemaleNormVal = raw.FemaleNormVal;
        }
    }
}
