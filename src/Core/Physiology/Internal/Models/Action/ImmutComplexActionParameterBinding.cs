using Newtonsoft.Json;

namespace Core.Physiology.Internal.Models.Action
{
    /// <summary>
    /// Immutable twin of ComplexActionParameterBinding: names the engine action and the parameter
    /// of it that a complex action parameter feeds.
    /// </summary>
    public record ImmutComplexActionParameterBinding
    {
        [JsonProperty(PropertyName = "Action", Required = Required.Always)]
        public readonly string Action;

        [JsonProperty(PropertyName = "Parameter", Required = Required.Always)]
        public readonly string Parameter;

        public ImmutComplexActionParameterBinding(string action, string parameter)
        {
            Action = action;
            Parameter = parameter;
        }

        /// <summary>
        /// Same form as the mutable binding, "Action.Parameter".
        /// </summary>
        public string ConvertToId()
        {
            return $"{Action}.{Parameter}";
        }
    }
}
