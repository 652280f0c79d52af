using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Physiology.Internal.Models.Action
{
    /// <summary>
    /// Editable twin of ImmutActionModel: one engine action with its selection, number and
    /// unit-number parameters. A null list means that kind of parameter is absent.
    /// </summary>
    public class ActionModel
    {
        [JsonProperty("Type")]
        public string Type;
        [JsonProperty("UI")]
        public bool UI;
        [JsonProperty("Name")]
        public string Name;
        [JsonProperty("Selections")]
        public List<ActionModelParameterSelection> Selections;
        [JsonProperty("Numbers")]
        public List<ActionModelParameterNumber> Numbers;
        [JsonProperty("UnitNumbers")]
        public List<ActionModelParameterUnitNumber> UnitNumbers;
    }
}
