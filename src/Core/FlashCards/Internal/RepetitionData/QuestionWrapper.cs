/*
 * Wraps a flash-card question with copies of its stored repetition values, or with zero defaults
 * for a new question, plus two writable flags that start false.
 */
using Core.Books.V2.Source;

namespace Core.FlashCards.Internal.RepetitionData
{
    public class QuestionWrapper
    {
        public readonly FlashCardsQuestion FlashCardsQuestion;
        public readonly int RepetitionFlawlessCounter;

        /// <summary>
        /// Processed and Repeat are the only fields that can change after construction.
        /// </summary>
        public bool Processed;
        public bool Repeat;

        public readonly System.DateTime RepetitionAnswerDateTime;
        public readonly int RepetitionRepeatDays;
        public readonly bool FromNewQuestion;

        public QuestionWrapper(FlashCardsQuestion q, FlashCardsRepetitionData.Repetition repetition)
        {
            FlashCardsQuestion = q;
            Processed = false;
            Repeat = false;
            RepetitionFlawlessCounter = repetition.Flawless;
            RepetitionAnswerDateTime = repetition.AnswerDateTime;
            RepetitionRepeatDays = repetition.RepeatDays;
            FromNewQuestion = false;
        }

        /// <summary>
        /// Answer time stays default(DateTime) and repeat days stay 0 here, so FromNewQuestion
        /// marks a new question.
        /// </summary>
        public QuestionWrapper(FlashCardsQuestion flashCardsQuestion)
        {
            FlashCardsQuestion = flashCardsQuestion;
            Processed = false;
            Repeat = false;
            RepetitionFlawlessCounter = 0;
            FromNewQuestion = true;
        }
    }
}
