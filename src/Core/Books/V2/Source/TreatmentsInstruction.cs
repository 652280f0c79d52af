/*
 * Treatment answer ids in three groups, recommendations, therapy and surgery, each split into
 * correct and distractor lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class TreatmentsInstruction
    {
        [JsonProperty(PropertyName = "recommendation_ids")]
        public Item RecommendationIds;

        [JsonProperty(PropertyName = "therapy_ids")]
        public Item TherapyIds;

        [JsonProperty(PropertyName = "surgery_ids")]
        public Item SurgeryIds;

        /// <summary>
        /// A group absent from JSON stays null, as does either list inside a present group.
        /// </summary>
        public class Item
        {
            [JsonProperty(PropertyName = "correct")]
            public List<int> Correct;

            [JsonProperty(PropertyName = "distractor")]
            public List<int> Distractor;
        }
    }
}
