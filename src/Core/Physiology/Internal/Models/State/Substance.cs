/*
 * Json.NET reads each entry's "Name" key into the public Name field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Core.Physiology.Internal.Models.State {
  public class Substance {
    [JsonProperty("Name")]
    public string Name;
  }
}
