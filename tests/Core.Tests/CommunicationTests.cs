using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.UI;
using Core.UI.MessageHint;
using Core.Books.V2;
using Core.Common;
using Core.Communication;
using Core.ScenarioSelector;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Core.Tests
{
    // The dialog's checklist steps are tracked by triggers; the complaint step's trigger carries
    // the complaint tree of the case as the answer the trainee is expected to collect.
    [Collection(PlayerLoop.Name)]
    public class CommunicationTests
    {
        // The location scene holds the patient's place with the point it sits at.
        private static void Ward()
        {
            var sitPoint = new GameObject("SitPoint") { tag = "ContactPoint" };
            sitPoint.transform.SetParent(new GameObject("VA304").transform);
        }

        // A conversation case (scenario type 9): one question of the conversation tree (11180) with the
        // patient's answer, and the check table's one action waiting for that question.
        [Fact]
        public void ACaseLaunchesAQuestionGetsThePatientsAnswerAndTheGradeReachesTheReport()
        {
            using var log = new LogRecorder();
            using var start = new DesktopStart(withBackend: true, scene: Ward, prepare: data =>
            {
                DiagnosticTests.PrepareCase(data, @"[{""name"":""Talk"",""level"":0},
                    {""name"":""Ask about smoking"",""level"":1,""grade"":100,""action_triggers"":[""SelectConversation101""]}]");
                Content.AddBook(data, "CheckupsV2", "Test/Conversation.json", @"{""Items"":[{""id"":11180,""name"":""Conversation""},
                    {""id"":101,""parent_id"":11180,""name"":""Smoking"",""details"":""Do you smoke?""},
                    {""id"":102,""parent_id"":101,""name"":""Never smoked"",""details"":""No, never.""}]}");
                Content.AddBook(data, "PatientStateCase", "Test/PatientStates.json", @"{""Items"":[{""id"":1,""state"":""PatientSit""}]}");
                Content.Store(data, "Test/Runtime/000000000007.json",
                    @"{""patient_state_id"":1,""checkups"":[{""id"":11180},{""id"":101},{""id"":102}]}");
                // The interface text of a failed language pack download (626).
                Content.Store(data, "CallarixBase/Common/catalog/translated/Interface/en.json",
                    @"{""Items"":[{""id"":626,""name"":""No language pack (#). Try again?""}]}");
            });
            DiagnosticTests.AddScoreBars(start);
            var selector = start.Container.Resolve<IScenarioSelectorController>();
            selector.SelectedScenario = DiagnosticTests.Case(9);
            selector.PrepareAndLaunchCase(CaseMode.Exam);
            var controller = Object.FindObjectOfType<CommunicationController>();
            var warning = Object.FindObjectOfType<Core.Warning.WarningView>();
            // The speech recognizer offers to download its language pack: the trainee accepts, but the
            // backend holds none, so the download's error is shown and the trainee goes on without it.
            Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf), log.ToString());
            PlayerLoop.Click(warning.warningButton1.btn);
            Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf && warning.warningText.text == "No language pack (402). Try again?"), log.ToString());
            PlayerLoop.Click(warning.warningButton2.btn);
            Assert.True(PlayerLoop.RunUntil(() => controller.IsLaunched), log.ToString());

            // The dialog panel lists the case's one dialog, the conversation; its question is chosen and
            // asked (the footer's left button).
            var panel = Object.FindObjectOfType<CommunicationUniversalPanelViewController>();
            Assert.True(PlayerLoop.RunUntil(() => panel.GetComponentsInChildren<TextButton>().Length == 1), log.ToString());
            PlayerLoop.Click(panel.GetComponentsInChildren<TextButton>().Single().btn);
            var question = panel.GetComponentsInChildren<ToggleTextButton>().Single();
            PlayerLoop.Click(question.GetComponentsInChildren<Button>().Single());
            var hint = Content.Field<MessageHintController>(controller, "messageHintController");
            var answered = false;
            PlayerLoop.Click(Content.Field<TextButton>(panel, "footerLeftButton").btn);
            // The patient answers what the case's conversation holds.
            Assert.True(PlayerLoop.RunUntil(() => answered |= hint.GetComponentsInChildren<TMPro.TMP_Text>(true).Any(t => t.text == "No, never.")), log.ToString());
            Assert.True(PlayerLoop.RunUntil(() => !hint.IsActive), log.ToString());

            // The case's last step done, it offers to finish with the debriefing: the report grades the
            // question asked.
            var (debriefing, report) = DiagnosticTests.ConfirmFinish(start, warning, log);
            // The conversation's section scores its one answer collected.
            Assert.Contains("## 1. Talk (100%)", report);
            Assert.Contains("1.1. Never smoked", report);
            Assert.Equal(100, debriefing.Score);
        }

        // The trainee at the fourth step asks a question that both the second step and the fifth wait
        // for: the step nearest to the current one, the fifth, is taken, however many triggers the
        // steps before it have. The third step's three questions, asked at the first step, moved the
        // trainee on to the fourth.
        [Fact]
        public void AQuestionSharedByTwoStepsMovesToTheStepNearestTheCurrentOne()
        {
            using var log = new LogRecorder();
            using var start = new DesktopStart(withBackend: true, scene: Ward, prepare: data =>
            {
                DiagnosticTests.PrepareCase(data, @"[{""name"":""Talk"",""level"":0},
                    {""name"":""Greet"",""level"":1,""grade"":20,""action_triggers"":[""SelectConversation101""]},
                    {""name"":""Smoking"",""level"":1,""grade"":20,""action_triggers"":[""SelectConversation103""]},
                    {""name"":""History"",""level"":1,""grade"":20,""action_triggers"":[""SelectConversation105"",""SelectConversation107"",""SelectConversation109""]},
                    {""name"":""Family"",""level"":1,""grade"":20,""action_triggers"":[""SelectConversation111""]},
                    {""name"":""Smoking again"",""level"":1,""grade"":20,""action_triggers"":[""SelectConversation103""]}]");
                var items = new List<string> { @"{""id"":11180,""name"":""Conversation""}" };
                foreach (var id in new[] { 103, 105, 107, 109 })
                {
                    items.Add($@"{{""id"":{id},""parent_id"":11180,""name"":""Q{id}"",""details"":""Question {id}?""}}");
                    items.Add($@"{{""id"":{id + 1000},""parent_id"":{id},""name"":""A{id}"",""details"":""Answer {id}.""}}");
                }
                Content.AddBook(data, "CheckupsV2", "Test/Conversation.json", @"{""Items"":[" + string.Join(",", items) + "]}");
                Content.AddBook(data, "PatientStateCase", "Test/PatientStates.json", @"{""Items"":[{""id"":1,""state"":""PatientSit""}]}");
                Content.Store(data, "Test/Runtime/000000000007.json", @"{""patient_state_id"":1,""checkups"":[{""id"":11180},"
                    + string.Join(",", new[] { 103, 105, 107, 109 }.SelectMany(id => new[] { id, id + 1000 }).Select(id => $@"{{""id"":{id}}}")) + "]}");
            });
            var selector = start.Container.Resolve<IScenarioSelectorController>();
            selector.SelectedScenario = DiagnosticTests.Case(9);
            selector.PrepareAndLaunchCase(CaseMode.Exam);
            var controller = Object.FindObjectOfType<CommunicationController>();
            var warning = Object.FindObjectOfType<Core.Warning.WarningView>();
            // No language pack: the trainee goes on without speech recognition.
            Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf), log.ToString());
            PlayerLoop.Click(warning.warningButton2.btn);
            Assert.True(PlayerLoop.RunUntil(() => controller.IsLaunched), log.ToString());
            var tracker = start.Container.Resolve<CommunicationModulesProvider>().CommunicationModules.Unwrap().Data.CheckTableTracker;

            var panel = Object.FindObjectOfType<CommunicationUniversalPanelViewController>();
            Assert.True(PlayerLoop.RunUntil(() => panel.GetComponentsInChildren<TextButton>().Length == 1), log.ToString());
            PlayerLoop.Click(panel.GetComponentsInChildren<TextButton>().Single().btn);
            void Ask(params int[] ids)
            {
                foreach (var question in panel.GetComponentsInChildren<ToggleTextButton>()
                             .Where(q => ids.Any(id => Content.Field<TMPro.TextMeshProUGUI>(q, "titleTmp").text == $"Question {id}?")))
                    PlayerLoop.Click(question.GetComponentsInChildren<Button>().Single());
                PlayerLoop.Click(Content.Field<TextButton>(panel, "footerLeftButton").btn);
            }
            Ask(105, 107, 109);
            Assert.True(PlayerLoop.RunUntil(() => tracker.GetCurrentAction().Name == "Family"), log.ToString());
            Assert.True(PlayerLoop.RunUntil(() => panel.GetComponentsInChildren<ToggleTextButton>().Length == 1), log.ToString());

            Ask(103);
            // The last step reached, the case offers to finish.
            Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf), log.ToString());
            Assert.Equal("Smoking again", tracker.GetCurrentAction().Name);
        }

        private static CheckUpRef Node(int id, string name, params CheckUpRef[] children)
        {
            var node = Content.CheckUp(id, name);
            foreach (var child in children)
                node.AddChild(child);
            return node;
        }

        // Groups end in a colon (a group with nothing under it gets the header mark), leaves down
        // to level 4 are listed, and deeper only odd levels print their names.
        [Fact]
        public void ComplaintStepExpectsTheComplaintTreeAsText()
        {
            var runtime = JsonConvert.DeserializeObject<ScenarioRuntimeData>(@"{""CheckUpsById"":{}}");
            Assert.Equal("skip", CheckTableActionConverter.FromCheckTableActionTrigger("SelectComplaint", runtime).ID);

            var complaints = Node(2732, "Complaints", Node(1, "Main",
                Node(2, "Pain", Node(3, "Chest"), Node(4, "Character", Node(5, "Sharp", Node(6, "Constant")))),
                Node(7, "Fever")));
            complaints.SetRootAndLevelRecursive("2732");
            runtime.CheckUpsById["2732"] = complaints;

            var trigger = CheckTableActionConverter.FromCheckTableActionTrigger("SelectComplaint", runtime);
            Assert.Equal("SelectComplaint", trigger.ID);
            Assert.Equal("Pain:\nChest\nSharp\nFeverComplaint_Header\n", trigger.ActionName);
            Assert.Equal("", CheckTableActionConverter.FromCheckTableActionTrigger("select_pulse", runtime).ActionName);
        }
    }
}
