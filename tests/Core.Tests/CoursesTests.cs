using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.PF;
using Core.Statistics;
using CoreNonVr.ComplexCourses;
using Cysharp.Threading.Tasks;
using Xunit;

namespace Core.Tests
{
    // The course detail popup: each entry opens once the entry before it is passed, that is once
    // its best score in the course's mode reaches the required score; entries not yet available
    // are hidden.
    [Collection(PlayerLoop.Name)]
    public class CoursesTests : IDisposable
    {
        private readonly PlayfabService _playfab;
        private readonly StatisticsManager _statistics;
        private readonly ComplexCoursesSelectorView _view;

        public CoursesTests()
        {
            var container = LocalSession.Container("courses");
            container.Bind<StatisticsManager>().AsSingle();
            container.Resolve<Language>().SetLanguagesData(@"[{""LanguageCode"":""en""}]");
            _playfab = container.Resolve<PlayfabService>();
            _statistics = container.Resolve<StatisticsManager>();
            PlayerLoop.Await(_playfab.BootstrapAsync());
            _view = container.InstantiateComponentOnNewGameObject<ComplexCoursesSelectorView>();
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(_view.gameObject);
            _playfab.Dispose();
        }

        private void Run(string caseId, CaseMode mode, double score)
        {
            PlayerLoop.Await(_statistics.AddReport(caseId, new[] { "1" }, new StatisticsData.Item(DateTime.Now) { mode = (int)mode, score = score }));
        }

        [Fact]
        public void EntryOpensWhenThePreviousOneReachesItsScoreInTheCourseMode()
        {
            Run("11", CaseMode.Exam, 80);
            Run("11", CaseMode.Learning, 40);
            Run("12", CaseMode.Exam, 50);
            Run("12", CaseMode.Learning, 100);
            var now = DateTime.UtcNow.AddMinutes(-1);
            var course = new CourseGroup(1, "Basics", new List<CourseItem>
            {
                new CourseContentCase(11, now, 70, (int)CaseMode.Exam),
                new CourseContentCase(12, now, 70, (int)CaseMode.Exam),
                new CourseContentCase(14, DateTime.UtcNow.AddDays(1), 10, (int)CaseMode.Exam),
                new CourseContentLesson(21, now, 60),
            });

            _view.SetActivePanel(true);
            Assert.True(PlayerLoop.RunUntil(() => _statistics.StatisticsData != null));
            _view.SetPopUpInfo(course, new List<LessonSelectorData>(), new List<ScenarioSelectorData>());

            var entries = Enumerable.Range(0, _view.itemSelectorContnetRoot.childCount)
                .Select(i => _view.itemSelectorContnetRoot.GetChild(i).GetComponent<ComplexCourseItemSelector>()).ToList();
            Assert.Equal(3, entries.Count);
            Assert.Equal(new[] { true, false, false }, entries.Select(e => e.IsPassed));
            Assert.Equal(new[] { false, false, true }, entries.Select(e => e.lockedIcon.activeSelf));
        }
    }
}
