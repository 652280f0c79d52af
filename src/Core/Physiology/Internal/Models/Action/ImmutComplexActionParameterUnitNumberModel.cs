/*
 * Holds a numeric parameter paired with a unit chosen from a list, combining the Number model's
 * range and value with the Selection model's Id lookup. Min, Max and the Units list come from
 * JSON. The value and unit Id are excluded from JSON and set only through the constructor. The
 * constructor stores every argument as given and does not clamp the value to the range.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Core.Physiology.Internal.Models.Action
{
    public record ImmutComplexActionParameterUnitNumberModel : IImmutComplexActionParameterModel
    {
        [JsonProperty(PropertyName = "ParameterType")]
        public const string ParameterType = "UnitNumber";

        [JsonProperty(PropertyName = "Binding", Required = Required.DisallowNull)]
        public readonly ImmutComplexActionParameterBinding Binding;

        [JsonProperty(PropertyName = "Name", Required = Required.DisallowNull)]
        public readonly string Name;

        [JsonProperty(PropertyName = "Min", Required = Required.DisallowNull)]
        public readonly double Min;

        [JsonProperty(PropertyName = "Max", Required = Required.DisallowNull)]
        public readonly double Max;

        /// <summary>
        /// Record equality compares this collection by reference, not by content.
        /// </summary>
        [JsonProperty(PropertyName = "Units", Required = Required.DisallowNull)]
        public readonly IReadOnlyCollection<ImmutComplexActionParameterBaseOptionModel> Units;

        [JsonIgnore]
        public readonly double SelectedValue;

        /// <summary>
        /// Looked up against the Ids in Units when printing; an unknown Id leaves the unit blank.
        /// </summary>
        [JsonIgnore]
        public readonly string SelecetedUnitId;

        public ImmutComplexActionParameterUnitNumberModel(ImmutComplexActionParameterBinding binding,
                                                          string name, 
                                                          double min, 
                                                          double max,
                                                          IReadOnlyCollection<ImmutComplexActionParameterBaseOptionModel> units,
                                                          double selectedValue, 
                                                          string selecetedUnitId)
        {
            Binding = binding;
            Name = name;
            Min = min;
            Max = max;
            Units = units;
            SelectedValue = selectedValue;
            SelecetedUnitId = selecetedUnitId;
        }

        public string GetId()
        {
            return Binding.ConvertToId();
        }

        public string DescriptionPretty()
        {
            // E.g. "Dose", 5 and a unit named "mg" give "Dose: 5.00 mg". With no matching unit the
            // text ends in a trailing space.
            return $"{Name}: {SelectedValue:0.00} {Units.FirstOrDefault(u => u.Id == SelecetedUnitId)?.Name}";
        }
    }
}
