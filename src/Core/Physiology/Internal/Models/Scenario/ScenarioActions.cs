using Core.Physiology.Internal.Models.Action;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Physiology.Internal.Models.Scenario
{
    /// <summary>
    /// A model that <para />
    /// - Contatins all the actions to be used in Scenarios
    /// </summary>
    public class ScenarioActions
    {
        /// <summary>
        /// Required.Always makes deserialization throw if this key is absent or null, so an empty
        /// scenario file must still supply an empty array.
        /// </summary>
        [JsonProperty("BaseActions", Required = Required.Always)]
        public List<string> BaseActions;
        [JsonProperty("CustomActions", Required = Required.Always)]
        public List<ComplexActionModel> CustomActions;

    }
}
