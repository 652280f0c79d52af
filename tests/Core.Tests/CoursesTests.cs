using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.PF;
using Core.Statistics;
using Core.UI.RecyclingListView;
using CoreNonVr.ComplexCourses;
using CoreNonVr.RensaVo;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Core.Tests
{
    // The course detail popup: each entry opens once the entry before it is passed, that is once
    // its best score in the course's mode reaches the required score; entries not yet available
    // are hidden. In the desktop start, the library lists the lessons of the test's book that its
    // licence grants, and the complex courses its course groups; an entry of a course opens its lesson in
    // the library, which launches it into the course controller.
    [Collection(PlayerLoop.Name)]
    public class CoursesTests
    {
        [Fact]
        public void EntryOpensWhenThePreviousOneReachesItsScoreInTheCourseMode()
        {
            var container = LocalSession.Container("courses");
            container.Bind<StatisticsManager>().AsSingle();
            container.Resolve<Language>().SetLanguagesData(@"[{""LanguageCode"":""en""}]");
            using var playfab = container.Resolve<PlayfabService>();
            var statistics = container.Resolve<StatisticsManager>();
            PlayerLoop.Await(playfab.BootstrapAsync());
            var view = container.InstantiateComponentOnNewGameObject<ComplexCoursesSelectorView>();
            try
            {
                void Run(string caseId, CaseMode mode, double score) =>
                    PlayerLoop.Await(statistics.AddReport(caseId, new[] { "1" }, new StatisticsData.Item(DateTime.Now) { mode = (int)mode, score = score }));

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

                view.SetActivePanel(true);
                Assert.True(PlayerLoop.RunUntil(() => statistics.StatisticsData != null));
                view.SetPopUpInfo(course, new List<LessonSelectorData>(), new List<ScenarioSelectorData>());

                var entries = Enumerable.Range(0, view.itemSelectorContnetRoot.childCount)
                    .Select(i => view.itemSelectorContnetRoot.GetChild(i).GetComponent<ComplexCourseItemSelector>()).ToList();
                Assert.Equal(3, entries.Count);
                Assert.Equal(new[] { true, false, false }, entries.Select(e => e.IsPassed));
                Assert.Equal(new[] { false, false, true }, entries.Select(e => e.lockedIcon.activeSelf));
            }
            finally
            {
                Object.Destroy(view.gameObject);
            }
        }

        // The test's book: a lesson and a course group holding it that its pack grants, and one of each that it doesn't.
        private static readonly Dictionary<string, string> Book = new()
        {
            ["LessonSelector"] = @"{""Items"":[
                {""id"":71,""name"":""Suturing"",""location_id"":1,""development_status_id"":1,""sources"":[]},
                {""id"":72,""name"":""Casting"",""location_id"":1,""development_status_id"":1,""sources"":[]}]}",
            ["CourseSelector"] = @"{""Items"":[
                {""id"":5,""name"":""Surgery"",""items"":[{""lesson_id"":71,""score"":50,""available_from"":""2020-01-01""}]},
                {""id"":6,""name"":""Orthopaedics"",""items"":[]}]}",
            ["DevelopmentStatus"] = @"{""Items"":[{""id"":1,""status"":1}]}",
            ["Location"] = @"{""Items"":[{""id"":1,""location"":""Theatre""}]}",
            ["LessonRuntime/000000000071/en.json"] = @"{""Items"":[{""type"":""narrative"",""heading"":""Cleaning"",""animation_end_time"":2}]}",
        };

        [Fact]
        public void TheLibraryAndTheComplexCoursesListTheLicensedCoursesAndOpenTheChosenLesson()
        {
            using var log = new LogRecorder();
            using var book = new LicensedBook(@"[{""name"":""Test pack"",""courses_ids"":[""71""],""complex_courses_ids"":[5]}]", Book);
            using var start = new DesktopStart(withBackend: true, prepare: book.Prepare);
            var library = Object.FindObjectOfType<LibrarySelectorView>();

            string[] Lessons() => Object.FindObjectsOfType<DCourseLibraryPreview>().Select(r => r.courseName.text).ToArray();
            Assert.True(PlayerLoop.RunUntil(() => Lessons().SequenceEqual(new[] { "Suturing" })), string.Join(", ", Lessons()));
            // The complex courses' rows are the scene's own (no prefab here); the list holds one per licensed course.
            var controller = Object.FindObjectOfType<ComplexCoursesSelectorController>();
            var courses = controller.GetComponent<ComplexCoursesSelectorView>();
            var list = courses.transform.Find("recyclingListView row/recyclingListView").GetComponent<RecyclingListView>();
            Assert.True(PlayerLoop.RunUntil(() => list.RowCount == 1));

            controller.OpenPopup(controller.DbRef.CourseTopGroups.Single(g => g.Name == "Surgery"));
            Assert.Equal("Surgery", courses.itemSelectorTitle.text);
            var entry = Assert.Single(Enumerable.Range(0, courses.itemSelectorContnetRoot.childCount)
                .Select(i => courses.itemSelectorContnetRoot.GetChild(i).GetComponent<ComplexCourseItemSelector>()));
            Assert.Equal("1. Suturing", entry.title.text);

            PlayerLoop.Click(entry.button);
            Assert.Equal("Suturing", library.caseName.text);
            PlayerLoop.Click(library.launchButton);
            Assert.True(PlayerLoop.RunUntil(() => log.Contains("[Launcher] Started Course -> ID: 71 Name: Suturing.")));
            // The lesson's runtime data comes from the book and the course goes on to load its scene,
            // which no content here holds.
            var course = Object.FindObjectOfType<LibrarySelectorController>().GetCourseController();
            Assert.True(PlayerLoop.RunUntil(() => !course.IsLoading));
            Assert.True(log.Contains("[SceneAndModelLoader] Loading Location"));
        }
    }
}
