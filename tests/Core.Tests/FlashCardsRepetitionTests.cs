using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.FlashCards.Internal.RepetitionData;
using CoreNonVr.FlashCards.Internal;
using CoreNonVr.FlashCards.Selector;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using FlashCardsAnswer = CoreNonVr.FlashCards.Internal.FlashCardsAnswer;
using Object = UnityEngine.Object;

namespace Core.Tests
{
    // A flash-card session as the session controller runs it: due repetitions are taken out of the
    // record, answered, and the unanswered ones are put back at the end. In the desktop start, a bundle
    // of the test's books opened from the selector is answered and its repetition data saved.
    [Collection(PlayerLoop.Name)]
    public class FlashCardsRepetitionTests
    {
        /// <summary>
        /// The bundle's three active questions, ids 1 to 3; a repetition for any other id lies
        /// outside the bundle.
        /// </summary>
        private static readonly List<FlashCardsQuestion> Questions =
            JsonConvert.DeserializeObject<List<FlashCardsQuestion>>(@"[{""id"":1,""is_active"":1},{""id"":2,""is_active"":1},{""id"":3,""is_active"":1}]");

        /// <summary>
        /// Built by serializing an anonymous object and reading it back, so these property names
        /// must match the record's JSON names. Dates are relative to now, so each call gives a
        /// fresh record. Q1 fell due a day ago (3 days since, every 2); Q2 is not due (answered
        /// now, every 4); Q3 has three flawless answers; Q4 is not in the bundle.
        /// </summary>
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

        /// <summary>
        /// QuestionsPerSession 10 exceeds the three questions, so the session is not cut short.
        /// </summary>
        private static List<QuestionWrapper> StartSession(FlashCardsRepetitionData record)
        {
            var bundle = new FlashCardsBundle(new FlashCardsBundleRaw { QuestionsPerSession = 10 }, Questions, 0);
            // ToList fixes the due list before RemoveRepetition changes the record.
            var due = record.GetCurrentRepetitions(bundle).ToList();
            due.ForEach(record.RemoveRepetition);
            // First throws if a due repetition had no question in Questions.
            return due.Select(r => new QuestionWrapper(Questions.First(q => q.Id == r.QuestionId), r)).ToList();
        }

        // Only the bundle's due questions that are not yet retired are asked; a sure right
        // answer extends the streak and doubles the interval.
        [Fact]
        public void SureRightAnswerToADueQuestionDoublesItsInterval()
        {
            var record = Record();

            var session = StartSession(record);
            // Only Q1: Q2 is not due, Q4 is outside the bundle, and Q3 is left out despite being
            // 30 days past its answer.
            var question = Assert.Single(session);
            Assert.Equal(1, question.FlashCardsQuestion.Id);
            // Answer 2 is the sure right answer: flawless 1→2 and interval 2→4 days; the
            // repetition is back in the record.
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
            // Answered 10 days ago with a 4-day interval, Q2 is now due as well; the asserted
            // order puts it before Q1.
            record.AllRepetitions.Single(r => r.QuestionId == 2).AnswerDateTime = DateTime.Now.AddDays(-10);
            var session = StartSession(record);
            Assert.Equal(new[] { 2, 1 }, session.Select(q => q.FlashCardsQuestion.Id));

            // Answer 0 is wrong: the streak resets and the question is marked to be asked again
            // this session.
            record.ProcessRepetition(session[0], 0);
            // Restores every session question, the answered one too, so the count of four shows no
            // repetition is added twice.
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

        // A second bundle whose questions file the server lacks is left out; the list still loads.
        [Fact]
        public void ABundleWithoutItsQuestionsFileIsLeftOutOfTheList()
        {
            using var start = new DesktopStart(withBackend: true, prepare: data =>
            {
                // The second AddBook writes the same selector file again, now with two bundles;
                // only the questions file stored for bundle 1 exists.
                BundleOfOneQuestion(data);
                Content.AddBook(data, "FlashCardsSelector", "Test/FlashCardsSelector/LangTag.json",
                    @"{""Items"":[{""id"":1,""name"":""Heart"",""development_status_id"":1,""questions_per_session"":5},
                        {""id"":2,""name"":""Lungs"",""development_status_id"":1,""questions_per_session"":5}]}");
            });
            var cards = start.Container.Resolve<FlashCardsRef>();
            Assert.True(PlayerLoop.RunUntil(() => cards.Ready));
            Assert.Equal("Heart", Assert.Single(cards.FlashCardsBundles).Name);
        }

        // The test's books: one bundle of one question, listed in the title data's book files.
        private static void BundleOfOneQuestion(string data)
        {
            Content.AddBook(data, "FlashCardsSelector", "Test/FlashCardsSelector/LangTag.json",
                @"{""Items"":[{""id"":1,""name"":""Heart"",""development_status_id"":1,""questions_per_session"":5}]}");
            Content.AddBook(data, "DevelopmentStatus", "Test/DevelopmentStatus/LangTag.json", @"{""Items"":[{""id"":1,""status"":1}]}");
            Content.Store(data, "CallarixBase/FlashCards/runtime/translated/000000000001/en.json", @"{""Items"":[{""id"":7,""is_active"":1,""question"":""Which chamber pumps blood to the body?"",
                ""explanation"":""The left ventricle."",""answers"":[{""is_correct"":false,""answer"":""Right atrium""},{""is_correct"":true,""answer"":""Left ventricle""}]}]}");
        }

        /// <summary>
        /// Each control sits in a row named after it; a missing path makes Find return null and
        /// GetComponent throw.
        /// </summary>
        private static T Child<T>(Component owner, string name) where T : Component => owner.transform.Find(name + " row/" + name).GetComponent<T>();

        [Fact]
        public void ABundleOpenedFromTheSelectorIsAnsweredAndItsRepetitionSaved()
        {
            using var start = new DesktopStart(withBackend: true, prepare: BundleOfOneQuestion);
            var cards = start.Container.Resolve<FlashCardsRef>();
            Assert.True(PlayerLoop.RunUntil(() => cards.Ready));
            var selector = Object.FindObjectOfType<FlashCardsSelectorController>();
            var view = selector.GetComponent<FlashCardsSelectorView>();

            selector.OpenPreviewPopup(Assert.Single(cards.FlashCardsBundles));
            Assert.Equal("Heart", view.bundleName.text);
            PlayerLoop.Click(view.launchButton);
            // The card's answers are ready once their contents are laid out.
            Assert.True(PlayerLoop.RunUntil(() => Object.FindObjectsOfType<FlashCardsAnswer>().Count(a => a.Correct) == 1));
            Assert.Equal(2, Object.FindObjectsOfType<FlashCardsAnswer>().Length);

            // The right answer, given as not sure: its explanation shows; once the user goes on, the card is
            // done for the session and its repetition is saved.
            var right = Object.FindObjectsOfType<FlashCardsAnswer>().Single(a => a.Correct);
            PlayerLoop.Click(Child<Toggle>(right, "toggle"));
            var session = Object.FindObjectOfType<SessionView>();
            // The toggle picks the answer and "not sure" submits it; continue becomes usable only
            // after the explanation is shown.
            PlayerLoop.Click(Child<Button>(session, "notSureButton"));
            var next = Child<Button>(session, "continueButton");
            Assert.True(PlayerLoop.RunUntil(() => next.IsActive() && next.IsInteractable()));
            Assert.Contains("The left ventricle.", right.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text));
            PlayerLoop.Click(next);
            var statistics = Object.FindObjectOfType<StatisticsView>();
            Assert.True(PlayerLoop.RunUntil(() => Child<Transform>(statistics, "panelRoot").gameObject.activeSelf));
            Assert.Equal("1", Child<TMPro.TextMeshProUGUI>(statistics, "correctAnsweredQuestionsCountTmp").text);
            PlayerLoop.Click(Child<Button>(statistics, "endSessionButton"));
            // Ending the session saves the repetition; the selector is idle only once that
            // finishes.
            Assert.True(PlayerLoop.RunUntil(() => !selector.IsRunning() && !selector.IsLoading()));

            // The bundle's statistics, read again from the saved data: one question to repeat, none new.
            PlayerLoop.Click(view.statisticsButton);
            Assert.True(PlayerLoop.RunUntil(() => view.statisticsPanel.activeSelf));
            // The one question now has a repetition, so it counts as one to repeat and none new.
            Assert.Equal("0", view.newQuestionsCounterTmp.text);
            Assert.Equal("1", view.repeatQuestionsCounterTmp.text);
            // Searched through every subfolder, since only the file's name is known.
            Assert.Contains("FlashCards.json", Directory.EnumerateFiles(Path.Combine(start.Backend.Data, "files"), "*", SearchOption.AllDirectories).Select(Path.GetFileName));
        }
    }
}
