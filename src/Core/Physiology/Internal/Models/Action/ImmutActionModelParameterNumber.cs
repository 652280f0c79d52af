/*
 * Immutable, JSON-named snapshot of one numeric action parameter with its current value and its
 * Min and Max bounds, copied from the mutable ActionModelParameterNumber and rendered as a labeled
 * line for ImmutActionModel's description.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Core.Physiology.Internal.Models.Action
{
    public record ImmutActionModelParameterNumber(string Type, string Name, double Current, double Min, double Max)
    {
        [JsonProperty("Type")]
        public string Type { get; init; } = Type;
        [JsonProperty("Name")]
        public string Name { get; init; } = Name;
        [JsonProperty("Current")]
        public double Current { get; init; }  = Current;
        [JsonProperty("Min")]
        public double Min { get; init; }  = Min;
        [JsonProperty("Max")]
        public double Max { get; init; }  = Max;

        public static ImmutActionModelParameterNumber FromMut(ActionModelParameterNumber model)
        {
            return new ImmutActionModelParameterNumber(
                model.Type, 
                model.Name,
                model.Current,
                model.Min,
                model.Max);
        }

        public string DescriptionPretty()
        {
            // The "0.00" format rounds to two decimals using the current culture's separator, so
            // Current 3.14159 gives "Name: 3.14". Min and Max are not shown.
            return $"{Name}: {Current:0.00}";
        }
    }
}
