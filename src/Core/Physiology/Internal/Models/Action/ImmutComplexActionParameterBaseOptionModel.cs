using Newtonsoft.Json;

namespace Core.Physiology.Internal.Models.Action
{
    /// <summary>
    /// Immutable option of a selection, sub-selection or unit list: a stable Id and a display Name.
    /// </summary>
    public record ImmutComplexActionParameterBaseOptionModel
    {
        [JsonProperty(PropertyName = "Id", Required = Required.Always)]
        public readonly string Id;

        [JsonProperty(PropertyName = "Name", Required = Required.Always)]
        public readonly string Name;

        public ImmutComplexActionParameterBaseOptionModel(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
