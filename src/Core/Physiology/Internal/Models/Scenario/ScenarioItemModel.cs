using Core.Physiology.Internal.Models.Action;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Physiology.Internal.Models.Scenario
{
    /// <summary>
    /// A model that <para />
    /// - Contatins the time, briefing and actions to be executed at a given time in Scenarios
    /// </summary>
    public class ScenarioItemModel
    {
        /// <summary>
        /// Optional, unlike ScenarioActions: a missing key leaves zero, and a missing Briefing or
        /// Actions stays null, so readers must handle null.
        /// </summary>
        [JsonProperty("Time")]              public double Time;
        [JsonProperty("Briefing")]          public string Briefing;
        [JsonProperty("Actions")]           public IReadOnlyList<ImmutComplexActionModel> Actions;
    }
}
