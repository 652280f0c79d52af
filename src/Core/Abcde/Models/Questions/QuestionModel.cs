/*
 * Holds a question and its answers as read from JSON. A question counts as answered once any
 * answer is selected. Responders starts empty and is never serialized.
 */
using System.Collections.Generic;
using System.Linq;

using Core.Physiology.Internal.Models.Questions;

using Newtonsoft.Json;

namespace Core.Abcde.Models.Questions
{
    public class QuestionModel
    {
        [JsonProperty(PropertyName = "Title", Required = Required.Always)]
        public string Title;

        [JsonProperty(PropertyName = "Answers", Required = Required.Always)]
        public List<AnswerModel> Answers;

        /// <summary>
        /// Any selected answer that is also correct makes the question correct, even if wrong
        /// answers are selected too.
        /// </summary>
        [JsonIgnore]
        public bool IsCorrect => Answers.Any(a => a.Correct && a.Selected);

        [JsonIgnore]
        public bool Answered => Answers.Any(a => a.Selected);

        [JsonIgnore]
        public readonly List<string> Responders = new List<string>();
    }
}
