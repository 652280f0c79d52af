/*
 * Lists, as read from JSON, which Atccs entries count as correct and which serve as distractors,
 * each entry with optional dosage, release form and taking method ids.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class AtccsInstruction
    {
        [JsonProperty(PropertyName = "correct")]
        public List<Item> Correct;
        [JsonProperty(PropertyName = "distractor")]
        public List<Item> Distractor;

        public class Item
        {
            [JsonProperty(PropertyName = "atccs_id")]
            public int AtccsId { get; set; }
            [JsonProperty(PropertyName = "dosage_id")]
            public int? DosageId;
            [JsonProperty(PropertyName = "release_form_id")]
            public int? ReleaseFormId;
            [JsonProperty(PropertyName = "taking_method_id")]
            public int? TakingMethodId;
            /// <summary>
            /// Dosage ids offered as wrong choices beside this entry; the field stays null when the
            /// JSON has no such key.
            /// </summary>
            [JsonProperty(PropertyName = "distractor_dosage_ids")]
            public int[] DistractorDosageIds;
        }
    }
}
