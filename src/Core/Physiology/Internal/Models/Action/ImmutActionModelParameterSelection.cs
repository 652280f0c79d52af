/*
 * Immutable snapshot of a selection parameter: a current value chosen from Values, with the
 * display name for each value kept at the same index in ValueNames. FromMut copies it from the
 * mutable model, and the name lookups turn a stored value into its display name for
 * DescriptionPretty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Core.Common;

namespace Core.Physiology.Internal.Models.Action
{
    public record ImmutActionModelParameterSelection(string Type, string Name, string Current, IReadOnlyCollection<string> Values, IReadOnlyCollection<string> ValueNames)
    {
        [JsonProperty("Type")]
        public string Type { get; init; } = Type;
        [JsonProperty("Name")]
        public string Name { get; init; } = Name;
        [JsonProperty("Current")]
        public string Current { get; init; } = Current;
        [JsonProperty("Values")]
        public IReadOnlyCollection<string> Values { get; init; } = Values;
        [JsonProperty("ValueNames")]
        public IReadOnlyCollection<string> ValueNames { get; init; } = ValueNames;

        public static ImmutActionModelParameterSelection FromMut(ActionModelParameterSelection model)
        {
            // Both lists are copied, so later changes to the mutable model's lists do not reach
            // this record.
            return new ImmutActionModelParameterSelection(
                model.Type, 
                model.Name, 
                model.Current, 
                new List<string>(model.Values), 
                new List<string>(model.ValueNames));
        }

        public string DescriptionPretty()
        {
            return $"{Name}: {GetCurrentValueName()}";
        }
        
        public string GetValueName(string value)
        {
            // Positions in Values and ValueNames must correspond. For example, Values ["a", "b"]
            // and ValueNames ["Alpha", "Beta"] map "b" at index 1 to "Beta".
            return ValueNames.ElementAt(Values.IndexOf(value));
        }
        
        public string GetCurrentValueName()
        {
            return GetValueName(Current);
        }
    }
}
