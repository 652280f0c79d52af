/*
 * Declares the shape of a status-instance JSON: a "case" object holding a list of check-ups, each
 * with an id and nested children. StatusInstance walks this tree to copy reference check-ups.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Books
{
    public class StatusInstanceJson
    {
        [JsonProperty("case")] public FullStatusJson fullStatusJson;
    
        public class FullStatusJson
        {
            [JsonProperty("checkUps")] public List<FullCheckUpJson> checkUpsJson;

            public class FullCheckUpJson
            {
                [JsonProperty("children")] public List<FullCheckUpJson> children;
                [JsonProperty("id")] public string id;
            }
        }
    }
}
