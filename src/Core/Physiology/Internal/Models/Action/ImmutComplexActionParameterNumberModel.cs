/*
 * Holds one numeric parameter of a complex action: a binding, a display name, a Min to Max range
 * and the chosen value. GetId is derived from the binding, and the value is shown as two-decimal
 * text.
 */
using System;
using Newtonsoft.Json;

namespace Core.Physiology.Internal.Models.Action
{
    public record ImmutComplexActionParameterNumberModel : IImmutComplexActionParameterModel
    {
        [JsonProperty(PropertyName = "ParameterType")]
        public const string ParameterType = "Number";

        [JsonProperty(PropertyName = "Binding", Required = Required.DisallowNull)]
        public readonly ImmutComplexActionParameterBinding Binding;

        [JsonProperty(PropertyName = "Name", Required = Required.DisallowNull)]
        public readonly string Name;

        [JsonProperty(PropertyName = "Min", Required = Required.DisallowNull)]
        public readonly double Min;

        [JsonProperty(PropertyName = "Max", Required = Required.DisallowNull)]
        public readonly double Max;

        /// <summary>
        /// Excluded from JSON, so the chosen value comes only from the constructor.
        /// </summary>
        [JsonIgnore]
        public readonly double SelectedValue;

        public ImmutComplexActionParameterNumberModel(ImmutComplexActionParameterBinding binding, string name, double min, double max, double selectedValue)
        {
            Binding = binding;
            Name = name;
            Min = min;
            Max = max;
            SelectedValue = selectedValue;
        }

        public string GetId()
        {
            return Binding.ConvertToId();
        }

        public string DescriptionPretty()
        {
            // Formats to two decimals in the current culture, e.g. Name "Rate" and 3.14159 give
            // "Rate: 3.14".
            return $"{Name}: {SelectedValue:0.00}";
        }
    }
}
