/*
 * Holds deserialized state as two lists, filled from the JSON arrays under "Substance" and
 * "Compound".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Core.Physiology.Internal.Models.State {
  public class StateModel {
    [JsonProperty("Substance")]
    public List<Substance> Substance;

    [JsonProperty("Compound")]
    public List<Substance> Compound;
  }
}
