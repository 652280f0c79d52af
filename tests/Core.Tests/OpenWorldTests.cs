using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Debriefing;
using Core.OpenWorld;
using Core.ReportViewer;
using Core.ScenarioSelector;
using CoreNonVr.OpenWorld.InteractableObject;
using Core.UI;
using Newtonsoft.Json;
using Platform.OpenWorld;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

namespace Core.Tests
{
    // An open-world scenario step from the books: a timed step is an animation; an untimed one is a
    // question whose answer buttons are placed at the scene points that its snap lines name. A case of
    // the test's own book is launched, answered and scored in the desktop start.
    [Collection(PlayerLoop.Name)]
    public class OpenWorldTests
    {
        private static ManipulationScenario Step(string json) => JsonConvert.DeserializeObject<ManipulationScenario>(json);

        [Fact]
        public void QuestionAnswersGoToTheirSnapPointsAndMismatchedListsAreRefused()
        {
            var question = new OpenWorldScenarioStep(Step(@"{""manipulationId"":""12"",""heading"":""Where?"",""timeEnd"":0,
                ""buttons"":[""Arm"",""Leg""],""Buttons_Snap"":""<0,LegPoint,x>\n<1,ArmPoint,y>""}"), 4);
            var animation = new OpenWorldScenarioStep(Step(@"{""manipulationId"":""12"",""heading"":""Wash"",""timeEnd"":3.5}"), 5);

            Assert.Equal(OpenWorldScenarioStep.Type.SingleAnswer, question.type);
            Assert.Equal((false, "LegPoint", "Arm", 4), question.SnapPoints[0]);
            Assert.Equal((true, "ArmPoint", "Leg", 4), question.SnapPoints[1]);
            Assert.Equal(OpenWorldScenarioStep.Type.Animation, animation.type);
            Assert.Null(animation.SnapPoints);
            Assert.Throws<ArgumentException>(() => new OpenWorldScenarioStep(Step(@"{""manipulationId"":""12"",""timeEnd"":0,
                ""buttons"":[""Arm"",""Leg""],""Buttons_Snap"":""<1,ArmPoint,y>""}"), 0));
            Assert.Throws<ArgumentException>(() => new OpenWorldScenarioStep(Step(@"{""manipulationId"":""12"",""timeEnd"":0,""buttons"":[""Arm""]}"), 0));
        }

        // The book's two question steps of manipulation 12, both answered at the scene point "Table".
        private const string Course = @"{""ManipulationScenarios2"":[
            {""manipulationId"":""12"",""heading"":""Where is the pulse taken?"",""timeEnd"":0,""buttons"":[""Wrist"",""Knee""],""Buttons_Snap"":""<1,Table,a>\n<0,Table,b>""},
            {""manipulationId"":""12"",""heading"":""Which hand is washed first?"",""timeEnd"":0,""buttons"":[""Left"",""Right""],""Buttons_Snap"":""<1,Table,a>\n<0,Table,b>""}]}";

        // The book's course file named in the title data, and the case's model in the content catalog.
        private static void Prepare(string data) => Prepare(data, Course);

        private static void Prepare(string data, string course)
        {
            Content.AddBook(data, "CoursesCallarix5", "CallarixBase/Courses/Courses_LangTag.json", course);
            Content.Store(data, "2025/Bundles/StandaloneLinux/catalog_bundles.json",
                @"{""Entries"":[{""Key"":""vl66"",""Type"":""Scene""},{""Key"":""DM12"",""Type"":""Prefab""}]}");
        }

        private static ScenarioSelectorData Case() => Content.Case(
            @"{""id"":21,""name"":""Pulse"",""location_id"":1,""development_status_id"":1,""scenario_type_id"":1,""dm_patient_id"":""DM12"",""sources"":[]}", "vl66", 2);

        private static UnityEngine.UI.Button Answer(string text) =>
            UnityEngine.Object.FindObjectsByType<TextButton>(FindObjectsInactive.Include, FindObjectsSortMode.None).SingleOrDefault(b => b.tmp.text == text)?.btn;

        // The location's scene point that the answers name: a table in front of the player.
        private static void Location() => new GameObject("Table", typeof(BoxCollider)).transform.position = new Vector3(0, 0, 3);

        // The answers of the step on screen, as a user points the mouse at their scene point and clicks it.
        private static void OpenAnswers(string answer)
        {
            Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<InteractableObjectPeripheral>() != null));
            PlayerLoop.ClickAt(GameObject.Find("Table").transform.position);
            Assert.True(PlayerLoop.RunUntil(() => Answer(answer)?.IsActive() == true));
        }

        // The case launched from the scenario selector in study mode, with the view's answer colours
        // (plain, right, wrong) and the model's timeline and camera, as their prefabs hold them.
        private static OpenWorldControllerPeripheral Launch(DesktopStart start)
        {
            var controller = start.Container.Resolve<OpenWorldControllerPeripheral>();
            var selector = start.Container.Resolve<IScenarioSelectorController>();
            controller.view.colors = new[] { Color.white, Color.green, Color.red };
            selector.SelectedScenario = Case();
            selector.PrepareAndLaunchCase(CaseMode.Study);
            Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("DM12") != null));
            var model = GameObject.Find("DM12");
            model.AddComponent<PlayableDirector>();
            new GameObject("Camera").AddComponent<Camera>().transform.SetParent(model.transform);
            return controller;
        }

        // A case whose one question has four answers at the table, launched and answered right: its
        // debriefing opens with the answer scored.
        [Fact]
        public void AQuestionWithFourAnswersIsLaunchedAndAnswered()
        {
            const string course = @"{""ManipulationScenarios2"":[{""manipulationId"":""12"",""heading"":""Where is the pulse taken?"",""timeEnd"":0,
                ""buttons"":[""Wrist"",""Knee"",""Elbow"",""Heel""],""Buttons_Snap"":""<1,Table,a>\n<0,Table,b>\n<0,Table,c>\n<0,Table,d>""}]}";
            using var start = new DesktopStart(withBackend: true, prepare: data => Prepare(data, course), scene: Location);
            var controller = Launch(start);

            OpenAnswers("Heel");
            PlayerLoop.Click(Answer("Wrist"));
            Assert.True(PlayerLoop.RunUntil(() => start.Container.Resolve<DebriefingController>().IsVisible));
            var report = File.ReadAllText(start.Container.Resolve<ReportController>().LastFilePath + ".html");
            Assert.Contains(">100%</text>", report);
        }

        // Launched from the scenario selector, the first step is answered wrong, then right, and the
        // second right: the finished case's saved report scores 50 %, the first step a mistake.
        [Fact]
        public void AStepAnsweredWrongThenRightIsAMistakeInTheReport()
        {
            using var start = new DesktopStart(withBackend: true, prepare: Prepare, scene: Location);
            var controller = Launch(start);

            OpenAnswers("Knee");
            PlayerLoop.Click(Answer("Knee"));
            PlayerLoop.Click(Answer("Wrist"));
            Assert.True(PlayerLoop.RunUntil(() => controller.view.actionTitle.text == "Which hand is washed first?"));
            OpenAnswers("Left");
            PlayerLoop.Click(Answer("Left"));
            // The finished case shows its debriefing, its saved report behind it.
            Assert.True(PlayerLoop.RunUntil(() => start.Container.Resolve<DebriefingController>().IsVisible));

            var report = File.ReadAllText(start.Container.Resolve<ReportController>().LastFilePath + ".html");
            Assert.Contains(">50%</text>", report);
            Assert.Contains("icon_Error\"></span> <color=#727272>1. </color>", report);
            Assert.Contains("icon_Pass\"></span> <color=#727272>2. </color>", report);
        }
    }
}
