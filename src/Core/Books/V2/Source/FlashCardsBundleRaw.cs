/*
 * JSON shape of a flashcard bundle. Its fields are left writable because the derived bundle
 * assigns them in its own constructor.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Books.V2.Source {
    public class FlashCardsBundleRaw {
        [JsonProperty(PropertyName = "id")]
        public int                  Id;
        [JsonProperty(PropertyName = "name")]
        public string               Name;
        [JsonProperty(PropertyName = "description")]
        public string               Description;
        [JsonProperty(PropertyName = "specialization_ids")]
        public List<string>         SpecializationIds;
        [JsonProperty(PropertyName = "competences_ids")]
        public List<string>         CompetencesIds;
        /// <summary>
        /// The raw status id from the JSON; the derived bundle separately stores a development
        /// status value that is passed to its constructor.
        /// </summary>
        [JsonProperty(PropertyName = "development_status_id")]
        public int                  DevelopmentStatusId;
        /// <summary>
        /// Copied as is; nothing here checks it against the number of questions.
        /// </summary>
        [JsonProperty(PropertyName = "questions_per_session")]
        public int                  QuestionsPerSession;
    }
}
