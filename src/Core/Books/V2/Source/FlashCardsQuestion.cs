/*
 * JSON shapes for a flashcard question and its answers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Books.V2.Source {
    public class FlashCardsQuestion {
        [JsonProperty(PropertyName = "id")]
        public int                         Id;
        /// <summary>
        /// Kept as an integer. Only exactly 1 counts as active, so 0, 2 or a missing key all leave
        /// the question inactive.
        /// </summary>
        [JsonProperty(PropertyName = "is_active")]
        private int                        _isActive;
        [JsonProperty(PropertyName = "question")]
        public string QuestionText;
        [JsonProperty(PropertyName = "explanation")]
        public string Explanation;
        [JsonProperty(PropertyName = "answers")]
        public List<FlashCardsAnswer> Answers;
        
        [JsonIgnore]
        public bool IsActive => _isActive == 1;
    }

    /// <summary>
    /// Each answer carries its own correctness flag, so the data may mark any number of answers
    /// correct.
    /// </summary>
    public class FlashCardsAnswer {
        [JsonProperty(PropertyName = "is_correct")]
        public bool IsCorrect;
        [JsonProperty(PropertyName = "answer")]
        public string Text;
    }
}
