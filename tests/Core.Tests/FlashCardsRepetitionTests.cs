using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2.Source;
using Core.FlashCards.Internal.RepetitionData;
using Newtonsoft.Json;
using Xunit;

namespace Core.Tests
{
    // A flash-card session as the session controller runs it: due repetitions are taken out of the
    // record, answered, and the unanswered ones are put back at the end.
    public class FlashCardsRepetitionTests
    {
        private static readonly List<FlashCardsQuestion> Questions =
            JsonConvert.DeserializeObject<List<FlashCardsQuestion>>(@"[{""id"":1,""is_active"":1},{""id"":2,""is_active"":1},{""id"":3,""is_active"":1}]");

        private static FlashCardsRepetitionData Record() => JsonConvert.DeserializeObject<FlashCardsRepetitionData>(JsonConvert.SerializeObject(new
        {
            repetitions = new[]
            {
                new { questionId = 1, flawless = 1, answerDateTime = DateTime.Now.AddDays(-3), repeatDays = 2 },
                new { questionId = 2, flawless = 0, answerDateTime = DateTime.Now, repeatDays = 4 },
                new { questionId = 3, flawless = 3, answerDateTime = DateTime.Now.AddDays(-30), repeatDays = 8 },
                new { questionId = 4, flawless = 0, answerDateTime = DateTime.Now.AddDays(-5), repeatDays = 1 },
            }
        }));

        private static List<QuestionWrapper> StartSession(FlashCardsRepetitionData record)
        {
            var bundle = new FlashCardsBundle(new FlashCardsBundleRaw { QuestionsPerSession = 10 }, Questions, 0);
            var due = record.GetCurrentRepetitions(bundle).ToList();
            due.ForEach(record.RemoveRepetition);
            return due.Select(r => new QuestionWrapper(Questions.First(q => q.Id == r.QuestionId), r)).ToList();
        }

        // Only the bundle's due questions that are not yet retired are asked; a sure right
        // answer extends the streak and doubles the interval.
        [Fact]
        public void SureRightAnswerToADueQuestionDoublesItsInterval()
        {
            var record = Record();

            var session = StartSession(record);
            var question = Assert.Single(session);
            Assert.Equal(1, question.FlashCardsQuestion.Id);
            record.ProcessRepetition(question, 2);

            var repetition = record.AllRepetitions.Single(r => r.QuestionId == 1);
            Assert.Equal(2, repetition.Flawless);
            Assert.Equal(4, repetition.RepeatDays);
            Assert.False(question.Repeat);
        }

        [Fact]
        public void WrongAnswerRestartsTheQuestionAndUnansweredOnesAreRestored()
        {
            var record = Record();
            record.AllRepetitions.Single(r => r.QuestionId == 2).AnswerDateTime = DateTime.Now.AddDays(-10);
            var session = StartSession(record);
            Assert.Equal(new[] { 2, 1 }, session.Select(q => q.FlashCardsQuestion.Id));

            record.ProcessRepetition(session[0], 0);
            session.ForEach(record.RestoreRepetition);

            var wrong = record.AllRepetitions.Single(r => r.QuestionId == 2);
            Assert.True(session[0].Repeat);
            Assert.Equal(0, wrong.Flawless);
            Assert.True(wrong.GetRepeatDateTime() <= DateTime.Now);
            var unanswered = record.AllRepetitions.Single(r => r.QuestionId == 1);
            Assert.Equal(1, unanswered.Flawless);
            Assert.Equal(2, unanswered.RepeatDays);
            Assert.Equal(4, record.AllRepetitions.Count);
        }
    }
}
