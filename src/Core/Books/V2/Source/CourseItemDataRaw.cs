/*
 * Holds one course item from JSON that points to a lesson or a case through optional ids. It also
 * has an optional case mode, a score and an availability value kept as a raw string.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class CourseItemDataRaw
    {
        [JsonProperty(PropertyName = "lesson_id")]
        public int? LessonId { get; set; }
        [JsonProperty(PropertyName = "case_id")]
        public int? CaseId { get; set; }
        [JsonProperty(PropertyName = "case_mode")]
        public int? CaseMode { get; set; }
        [JsonProperty(PropertyName = "score")]
        public int Score { get; set; }
        [JsonProperty(PropertyName = "available_from")]
        public string AvailableFrom { get; set; }
    }
}
