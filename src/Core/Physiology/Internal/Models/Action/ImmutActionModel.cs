/*
 * Holds an immutable snapshot of an action and its typed parameters, built either by deserializing
 * a JSON array with Newtonsoft.Json or by copying a mutable ActionModel through each parameter
 * record's FromMut. Callers look up parameters by their Type string and get back a Res carrying
 * either the match or an error message. They can also render all current values as text through
 * each parameter's DescriptionPretty. Any of the three parameter collections may be null, and the
 * lookups and the description builder all handle that case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using Core.Common;


namespace Core.Physiology.Internal.Models.Action
{
    /// <summary>
    /// Each property is redeclared from its positional parameter so it can carry a JsonProperty
    /// name, and the init accessors mean a change is made through a with expression that yields a
    /// new copy.
    /// </summary>
    public record ImmutActionModel(string Type, bool UI, string Name, IReadOnlyCollection<ImmutActionModelParameterSelection>? Selections, IReadOnlyCollection<ImmutActionModelParameterNumber>? Numbers,
        IReadOnlyCollection<ImmutActionModelParameterUnitNumber>? UnitNumbers)
    {
        [JsonProperty("Type")]
        public string Type { get; init; } = Type;
        [JsonProperty("UI")]
        public bool UI { get; init; } = UI;
        [JsonProperty("Name")]
        public string Name { get; init; } = Name;
        [JsonProperty("Selections")]
        public IReadOnlyCollection<ImmutActionModelParameterSelection>? Selections { get; init; } = Selections;
        [JsonProperty("Numbers")]
        public IReadOnlyCollection<ImmutActionModelParameterNumber>? Numbers { get; init; } = Numbers;
        [JsonProperty("UnitNumbers")]
        public IReadOnlyCollection<ImmutActionModelParameterUnitNumber>? UnitNumbers { get; init; } = UnitNumbers;

        /// <summary>
        /// Parses the whole JSON array into a list. Any exception thrown while parsing is caught
        /// and returned as the failed result instead of propagating, so callers check the Res
        /// rather than wrapping this call in try/catch.
        /// </summary>
        public static Res<List<ImmutActionModel>> FromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<ImmutActionModel>>(json)!;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        public static ImmutActionModel FromActionModel(ActionModel actionModel)
        {
            // A null collection on the source stays null here, while a present one is projected
            // element by element into a new List. An empty source collection therefore gives an
            // empty list, not null.
            return new ImmutActionModel(
                actionModel.Type,
                actionModel.UI,
                actionModel.Name,
                actionModel.Selections?.Select(ImmutActionModelParameterSelection.FromMut).ToList(),
                actionModel.Numbers?.Select(ImmutActionModelParameterNumber.FromMut).ToList(),
                actionModel.UnitNumbers?.Select(ImmutActionModelParameterUnitNumber.FromMut).ToList());
        }

        public Res<ImmutActionModelParameterSelection> GetSelection(string selectionType)
        {
            // Matches Type by string equality, and the first match wins when several share a Type.
            // The error text tells a null Selections collection apart from a missing entry.
            var res = Selections?.FirstOrDefault(s => s.Type == selectionType);
            return res == null ? 
                Res<ImmutActionModelParameterSelection>.Err($"[ImmutActionModel] {Type}: Failed to get selection [{selectionType}], "
                                                            + (Selections == null ? "Parameters.Selections is null" : "selection not found")) :
                Res<ImmutActionModelParameterSelection>.Ok(res);
        }

        public Res<ImmutActionModelParameterNumber> GetNumber(string numberType)
        {
            var res = Numbers?.FirstOrDefault(s => s.Type == numberType);
            return res == null ? 
                Res<ImmutActionModelParameterNumber>.Err($"[ActionModel] {Type}: Failed to get number [{numberType}], "
                                                         + (Numbers == null ? "Parameters.Numbers is null" : "number not found")) :
                Res<ImmutActionModelParameterNumber>.Ok(res);
        }

        public Res<ImmutActionModelParameterUnitNumber> GetUnitNumber(string unitNumberType)
        {
            var res = UnitNumbers?.FirstOrDefault(s => s.Type == unitNumberType);
            return res == null ? 
                Res<ImmutActionModelParameterUnitNumber>.Err($"[ActionModel] {Type}: Failed to get unit number [{unitNumberType}], "
                                                             + (UnitNumbers == null ? "Parameters.UnitNumbers is null" : "unit number not found")) :
                Res<ImmutActionModelParameterUnitNumber>.Ok(res);
        }

        public string ParametersDescriptionPretty()
        {
            var description = "";
            // Numbers come first, then Selections, then UnitNumbers, and each line ends in a
            // newline, so the result has a trailing newline and is empty when every collection is
            // null or empty. For example, one number "Rate: 12.00" and one selection "Mode: Fast"
            // give "Rate: 12.00\nMode: Fast\n".
            if (Numbers != null) description = Numbers.Aggregate(description, (current, number) => current + number.DescriptionPretty() + '\n');
            if (Selections != null) description = Selections.Aggregate(description, (current, selection) => current + selection.DescriptionPretty() + '\n');
            if (UnitNumbers != null) description = UnitNumbers.Aggregate(description, (current, unitNumber) => current + unitNumber.DescriptionPretty() + '\n');
            return description;
        }
    }
}
