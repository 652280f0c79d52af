/*
 * Parses a JSON array of questions into a Res that holds either the list or the caught exception,
 * then marks each question's first answer as correct. IsCorrect and Answered read the answers'
 * runtime Selected flags.
 */
using Core.Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Core.Physiology.Internal.Models.Questions
{
    public class QuestionModel
    {
        [JsonProperty(nameof(Question), Required = Required.Always)]
        public string Question;
        [JsonProperty(nameof(Diagnosis), Required = Required.Always)]
        public bool Diagnosis;
        [JsonProperty(nameof(Answers), Required = Required.Always)]
        public List<AnswerModel> Answers;
        [JsonIgnore]
        public bool IsCorrect => Answers.Any(a => a.Correct && a.Selected);

        [JsonIgnore]
        public bool Answered => Answers.Any(a => a.Selected);
        public static Res<List<QuestionModel>> FromJson(string json)
        {
            try
            {
                var questions = JsonConvert.DeserializeObject<List<QuestionModel>>(json);
                foreach (var question in questions)
                {
                    // Position decides correctness: whichever answer is listed first in the JSON
                    // counts as correct.
                    question.Answers[0].Correct = true;
                }
                return questions;
            }
            catch (System.Exception e)
            {
                // A missing required property, an empty Answers list or a JSON null all end up
                // here as the failure.
                return e;
            }
        }
    }
}
