using Newtonsoft.Json;

namespace Core.Physiology.Internal.Models.Action
{
    /// <summary>
    /// Immutable numeric parameter that carries a unit. Nothing here checks that Current lies
    /// within Min and Max.
    /// </summary>
    public record ImmutActionModelParameterUnitNumber(string Type, string Name, double Current, double Min, double Max, string Unit)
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
        [JsonProperty("Unit")]
        public string Unit { get; init; } = Unit;

        public static ImmutActionModelParameterUnitNumber FromMut(ActionModelParameterUnitNumber model)
        {
            return new ImmutActionModelParameterUnitNumber(
                model.Type,
                model.Name,
                model.Current,
                model.Min,
                model.Max,
                model.Unit);
        }
        
        /// <summary>
        /// Formats the value with two decimals, so 3 becomes "3.00". The Unit is not included in
        /// the text, so callers that need it must add it themselves.
        /// </summary>
        public string DescriptionPretty()
        {
            return $"{Name}: {Current:F2}";
        }
    }
}
