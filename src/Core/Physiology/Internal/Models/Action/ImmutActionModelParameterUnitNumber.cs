/*
 * Immutable snapshot of a numeric parameter that also carries a unit: the current value with its
 * Min and Max bounds, the chosen unit, and the available units with matching display names.
 * FromMut copies it from the mutable model, and GetUnitName turns a unit string into its display
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Newtonsoft.Json;

namespace Core.Physiology.Internal.Models.Action
{
    public record ImmutActionModelParameterUnitNumber(string Type, string Name, double CurrentValue, double Min, double Max, string CurrentUnit,
        IReadOnlyCollection<string> Units, IReadOnlyCollection<string> UnitNames)
    {
        [JsonProperty("Type")]
        public string Type { get; init; } = Type;
        [JsonProperty("Name")]
        public string Name { get; init; } = Name;
        [JsonProperty("CurrentValue")]
        public double CurrentValue { get; init; }  = CurrentValue;
        [JsonProperty("Min")]
        public double Min { get; init; }  = Min;
        [JsonProperty("Max")]
        public double Max { get; init; }  = Max;
        [JsonProperty("CurrentUnit")]
        public string CurrentUnit { get; init; } = CurrentUnit;
        [JsonProperty("Units")]
        public IReadOnlyCollection<string> Units { get; init; } = Units;
        [JsonProperty("UnitNames")]
        public IReadOnlyCollection<string> UnitNames { get; init; } = UnitNames;

        public static ImmutActionModelParameterUnitNumber FromMut(ActionModelParameterUnitNumber model)
        {
            // The unit lists are copied into new lists, so the record does not share them with the
            // mutable model.
            return new ImmutActionModelParameterUnitNumber(
                model.Type,
                model.Name,
                model.CurrentValue,
                model.Min,
                model.Max,
                model.CurrentUnit,
                new List<string>(model.Units),
                new List<string>(model.UnitNames));
        }
        
        public string DescriptionPretty()
        {
            // Only the value is rendered, with two decimals under the F2 format, so 7.5 gives
            // "Name: 7.50"; the current unit does not appear.
            return $"{Name}: {CurrentValue:F2}";
        }

        /// <summary>
        /// Units and UnitNames line up by index, so a unit's name sits at the unit's position.
        /// </summary>
        public string GetUnitName(string unit)
        {
            // For example, with Units ["mg", "g"] and UnitNames ["milligram", "gram"], "g" sits at
            // index 1, so "gram" is returned.
            return UnitNames.ElementAt(Units.IndexOf(unit));
        }
    }
}
