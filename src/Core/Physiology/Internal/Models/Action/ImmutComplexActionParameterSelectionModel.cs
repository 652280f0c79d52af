/*
 * Holds a parameter whose value is one of a fixed set of options. Only the selected option's Id is
 * kept, and its Name is looked up in Options when text is needed. GetId comes from the binding, as
 * in the numeric parameter models.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

namespace Core.Physiology.Internal.Models.Action
{
    public record ImmutComplexActionParameterSelectionModel : IImmutComplexActionParameterModel
    {
        [JsonProperty(PropertyName = "ParameterType")]
        public const string ParameterType = "Selection";

        [JsonProperty(PropertyName = "Binding", Required = Required.DisallowNull)]
        public readonly ImmutComplexActionParameterBinding Binding;

        [JsonProperty(PropertyName = "Name", Required = Required.DisallowNull)]
        public readonly string Name;

        [JsonProperty(PropertyName = "Options", Required = Required.DisallowNull)]
        public readonly IReadOnlyCollection<ImmutComplexActionParameterBaseOptionModel> Options;

        /// <summary>
        /// Matched against option Ids when printing; nothing here checks that a match exists.
        /// </summary>
        [JsonIgnore]
        public readonly string SelectedOptionId;

        public ImmutComplexActionParameterSelectionModel(ImmutComplexActionParameterBinding binding,
                                                         string name, 
                                                         IReadOnlyCollection<ImmutComplexActionParameterBaseOptionModel> options,
                                                         string selectedOptionId)
        {
            Binding = binding;
            Name = name;
            Options = options;
            SelectedOptionId = selectedOptionId;
        }

        public string GetId()
        {
            return Binding.ConvertToId();
        }

        public string DescriptionPretty()
        {
            // With no matching Id the lookup yields null, which interpolates as empty, so the
            // result is just "Name: ". With duplicate Ids the first one wins.
            return $"{Name}: {Options.FirstOrDefault(o => o.Id == SelectedOptionId)?.Name}";
        }

        public string GetValueName(string optionId)
        {
            // Returns null for an unknown optionId.
            return Options.FirstOrDefault(o => o.Id == optionId)?.Name;
        }
    }
}
