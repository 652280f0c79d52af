using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2.Source;
using Newtonsoft.Json;

namespace Core.FlashCards.Internal.RepetitionData
{
    /// <summary>
    /// The learner's spaced-repetition record: for each answered question, when it was last answered, after
    /// how many days it is due again and how many sure, correct answers it has had in a row (three or more
    /// retire the question). Questions made inactive in the books are kept but left out of ActiveRepetitions.
    /// </summary>
    public class FlashCardsRepetitionData
    {
        public const int RetiredFlawlessCount = 3;

        [JsonProperty(PropertyName = "repetitions")]
        public List<Repetition> AllRepetitions = new List<Repetition>();

        [JsonIgnore]
        private readonly HashSet<int> _inactiveQuestionIds = new HashSet<int>();

        [JsonIgnore]
        public IEnumerable<Repetition> ActiveRepetitions => AllRepetitions.Where(r => !_inactiveQuestionIds.Contains(r.QuestionId));

        public FlashCardsRepetitionData()
        {
        }

        public FlashCardsRepetitionData(IEnumerable<int> inactiveQuestionIds)
        {
            SetInactiveQuestionIds(inactiveQuestionIds);
        }

        public class Repetition
        {
            [JsonProperty(PropertyName = "questionId")]
            public int QuestionId;
            [JsonProperty(PropertyName = "flawless")]
            public int Flawless;
            [JsonProperty(PropertyName = "answerDateTime")]
            public DateTime AnswerDateTime;
            [JsonProperty(PropertyName = "repeatDays")]
            public int RepeatDays;

            public DateTime GetRepeatDateTime() => AnswerDateTime.AddDays(RepeatDays);
        }

        public static bool IsValid(FlashCardsRepetitionData data)
        {
            return data?.AllRepetitions != null && data.AllRepetitions.All(r => r != null);
        }

        public void SetInactiveQuestionIds(IEnumerable<int> inactiveQuestionIds)
        {
            _inactiveQuestionIds.Clear();
            if (inactiveQuestionIds != null)
                _inactiveQuestionIds.UnionWith(inactiveQuestionIds);
        }

        /// <summary>The bundle's repetitions that are due now and not retired, the longest overdue first.</summary>
        public IEnumerable<Repetition> GetCurrentRepetitions(FlashCardsBundle bundle)
        {
            var now = DateTime.Now;
            var questionIds = new HashSet<int>(bundle.Questions.Select(q => q.Id));
            return ActiveRepetitions
                .Where(r => questionIds.Contains(r.QuestionId) && r.Flawless < RetiredFlawlessCount && r.GetRepeatDateTime() <= now)
                .OrderBy(r => r.GetRepeatDateTime());
        }

        /// <summary>Repetitions of the given questions that are not retired, due or not.</summary>
        public IEnumerable<Repetition> GetForcedRepetitions(List<int> questionIds)
        {
            return ActiveRepetitions.Where(r => questionIds.Contains(r.QuestionId) && r.Flawless < RetiredFlawlessCount);
        }

        public void RemoveRepetition(Repetition repetition)
        {
            AllRepetitions.Remove(repetition);
        }

        /// <summary>
        /// Puts back the repetition a session took out for a question left unanswered. A question that was
        /// answered already has its new repetition, and a new question had none: nothing is added then.
        /// </summary>
        public void RestoreRepetition(QuestionWrapper question)
        {
            var questionId = question.FlashCardsQuestion.Id;
            if (question.FromNewQuestion || AllRepetitions.Any(r => r.QuestionId == questionId))
                return;

            AllRepetitions.Add(new Repetition
            {
                QuestionId = questionId,
                Flawless = question.RepetitionFlawlessCounter,
                AnswerDateTime = question.RepetitionAnswerDateTime,
                RepeatDays = question.RepetitionRepeatDays
            });
        }

        /// <summary>
        /// Records an answer. Grade 0 (wrong or "do not know") resets the streak, makes the question due at
        /// once and marks it to be repeated in this session; grade 1 (correct but not sure) keeps the streak
        /// and the interval (at least a day); grade 2 (correct and sure) adds to the streak and doubles the
        /// interval.
        /// </summary>
        public void ProcessRepetition(QuestionWrapper question, int grade)
        {
            var questionId = question.FlashCardsQuestion.Id;
            var previous = AllRepetitions.FirstOrDefault(r => r.QuestionId == questionId);
            int flawless = previous?.Flawless ?? question.RepetitionFlawlessCounter;
            int repeatDays = previous?.RepeatDays ?? question.RepetitionRepeatDays;

            switch (grade)
            {
                case <= 0:
                    flawless = 0;
                    repeatDays = 0;
                    break;
                case 1:
                    repeatDays = Math.Max(1, repeatDays);
                    break;
                default:
                    flawless++;
                    repeatDays = repeatDays <= 0 ? 1 : repeatDays * 2;
                    break;
            }

            if (previous != null)
                AllRepetitions.Remove(previous);

            AllRepetitions.Add(new Repetition
            {
                QuestionId = questionId,
                Flawless = flawless,
                AnswerDateTime = DateTime.Now,
                RepeatDays = repeatDays
            });

            question.Processed = true;
            question.Repeat = grade <= 0;
        }
    }
}
