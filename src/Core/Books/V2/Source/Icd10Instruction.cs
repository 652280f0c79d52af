/*
 * JSON shape grouping ICD-10 items into five lists by role: underlying, concomitant, background,
 * complication and distractor.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Books.V2.Source {
    public class Icd10Instruction {
        [JsonProperty(PropertyName = "underlying")]
        public List<Item> Underlying;
        [JsonProperty(PropertyName = "concomitant")]
        public List<Item> Concomitant;
        [JsonProperty(PropertyName = "background")]
        public List<Item> Background;
        [JsonProperty(PropertyName = "complication")]
        public List<Item> Complication;
        [JsonProperty(PropertyName = "distractor")]
        public List<Item> Distractor;

        public class Item {
            [JsonProperty(PropertyName = "icd_id")]
            public int IcdId { get; set; }
            /// <summary>
            /// Nullable, so an item may carry no correct description; a missing key leaves it null.
            /// </summary>
            [JsonProperty(PropertyName = "correct_description_id")]
            public int? CorrectDescriptionId;
            /// <summary>
            /// Ids of descriptions offered as wrong choices; this is null when the key is absent.
            /// </summary>
            [JsonProperty(PropertyName = "distractor_description_ids")]
            public int[] DistractorDescriptionIds;
        }
    }
}
