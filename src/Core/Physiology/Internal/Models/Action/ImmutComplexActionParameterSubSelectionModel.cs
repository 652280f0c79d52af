/*
 * Models a selection whose options each carry their own list of nested parameters, so parameter
 * trees can be built by nesting. Unlike the binding-based models, its id is a plain string
 * supplied to the constructor. The selected option is found by Id at print time. DescriptionPretty
 * then walks that option's parameters and calls each one's DescriptionPretty, which recurses when
 * a nested parameter is itself a sub-selection.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

namespace Core.Physiology.Internal.Models.Action
{
    public record ImmutComplexActionParameterSubSelectionModel : IImmutComplexActionParameterModel
    {
        [JsonProperty(PropertyName = "ParameterType")]
        public const string ParameterType = "SubSelection";

        [JsonProperty(PropertyName = "Id", Required = Required.DisallowNull)]
        public readonly string Id;

        [JsonProperty(PropertyName = "Name", Required = Required.DisallowNull)]
        public readonly string Name;

        [JsonProperty(PropertyName = "Options", Required = Required.DisallowNull)]
        public readonly IReadOnlyCollection<ImmutSubSelectionOptionModel> Options;

        [JsonIgnore]
        public readonly string SelectedOptionId;

        public ImmutComplexActionParameterSubSelectionModel(string id,
                                                            string name, 
                                                            IReadOnlyCollection<ImmutSubSelectionOptionModel> options,
                                                            string selectedOptionId)
        {
            Id = id;
            Name = name;
            Options = options;
            SelectedOptionId = selectedOptionId;
        }

        public string GetId()
        {
            return Id;
        }

        public string DescriptionPretty()
        {
            // Unlike the flat selection model, an unmatched SelectedOptionId throws here instead
            // of printing an empty name.
            var selectedOption = Options.FirstOrDefault(o => o.Id == SelectedOptionId);
            if (selectedOption == null)
            {
                throw new Exception($"[{nameof(ImmutComplexActionParameterSubSelectionModel)}] {GetId()} Failed to pretty pring, no option selected!");
            }
            
            // The header comes first, then one line per nested parameter in collection order, e.g.
            // "Mode: Manual\nRate: 2.50". Nested multi-line texts are appended whole.
            var prettyPrint = $"{Name}: {selectedOption.Name}";
            foreach (var option in selectedOption.Parameters)
            {
                prettyPrint += $"\n{option.DescriptionPretty()}";
            }

            return prettyPrint;
        }

        public string DescriptionPrettyHeaderOnly()
        {
            // Uses the same lookup and exception as DescriptionPretty, but leaves out the nested
            // parameters.
            var selectedOption = Options.FirstOrDefault(o => o.Id == SelectedOptionId);
            if (selectedOption == null)
            {
                throw new Exception($"[{nameof(ImmutComplexActionParameterSubSelectionModel)}] {GetId()} Failed to pretty pring, no option selected!");
            }
            
            return $"{Name}: {selectedOption.Name}";
        }

        public string GetOptionName(string optionId)
        {
            // Returns null for an unknown optionId rather than throwing.
            return Options.FirstOrDefault(o => o.Id == optionId)?.Name;
        }

        /// <summary>
        /// An option of a sub-selection: its Id and Name come from the base option model, and it
        /// adds the parameters shown when this option is selected.
        /// </summary>
        public record ImmutSubSelectionOptionModel : ImmutComplexActionParameterBaseOptionModel
        {
            [JsonProperty(PropertyName = "Parameters", Required = Required.DisallowNull)]
            public IReadOnlyCollection<IImmutComplexActionParameterModel> Parameters;

            public ImmutSubSelectionOptionModel(string id, string name, IReadOnlyCollection<IImmutComplexActionParameterModel> parameters) : base(id, name)
            {
                Parameters = parameters;
            }
        }
    }
}
