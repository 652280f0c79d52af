/*
 * Deserialization wrapper that reads the manipulation scenario list from the
 * "ManipulationScenarios2" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Books
{
    public class CoursesCallarix
    {
        [JsonProperty(PropertyName = "ManipulationScenarios2")]
        public List<ManipulationScenario> manipulationScenarios;
    }
}
