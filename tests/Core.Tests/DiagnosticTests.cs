using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Diagnostic.Data.CheckTable;
using Core.Diagnostic.Data.PromptReport;
using Core.Diagnostic.ScenarioUI.Components.View;
using Core.Diagnostic.ScenarioUI.Components.PanelOnlyButtons;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using Core.Diagnostic;
using Core.ReportViewer.Document;
using Core.ScenarioSelector;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // What a diagnostic case's report says about each checked action: the report name of a
    // finding, and the status lines of the prompt report sent for the summary.
    [Collection(PlayerLoop.Name)]
    public class DiagnosticTests
    {
        private static readonly List<AgePeriodRaw> AgePeriods =
            JsonConvert.DeserializeObject<List<AgePeriodRaw>>(@"[{""id"":1,""name"":""A""},{""id"":2,""name"":""AB""}]");

        // The case's books: the patient, its age period and gender, the check table and the runtime data.
        internal static void PrepareCase(string data, string checkTable)
        {
            Content.AddBook(data, "Gender", "Test/Gender.json", @"{""Items"":[{""id"":1,""value"":0,""name"":""Male""}]}");
            Content.AddBook(data, "AgePeriod", "Test/AgePeriod.json", @"{""Items"":[{""id"":1,""name"":""Adult"",""age_begin"":18,""age_end"":60,""gender_id"":1,""contact_point_category"":0}]}");
            Content.AddBook(data, "Race", "Test/Race.json", @"{""Items"":[{""id"":1,""value"":0,""name"":""Any""}]}");
            Content.AddBook(data, "Patient", "Test/Patient.json", @"{""Items"":[{""id"":1,""age"":40,""age_period_id"":1,""race_id"":1,""first_name"":""Ann"",""last_name"":""Lee""}]}");
            Content.AddBook(data, "CheckTables", "Test/CheckTables.json", @"{""Items"":[{""id"":1,""actions"":" + checkTable + "}]}");
            Content.AddBook(data, "CheckupsV2", "Test/Checkups.json", @"{""Items"":[{""id"":5787,""name"":""Palpation""},{""id"":6067,""name"":""Percussion""},{""id"":7765,""name"":""Defaults""},{""id"":11497,""name"":""Abdomen""}]}");
            Content.AddBook(data, "DiagnosticRuntime", "Test/Runtime", null);
            Content.Store(data, "Test/Runtime/000000000007.json", @"{""checkups"":[]}");
            Content.Store(data, "2025/Bundles/StandaloneLinux/catalog_bundles.json",
                @"{""Entries"":[{""Key"":""vl66"",""Type"":""Scene""},{""Key"":""Ward"",""Type"":""Scene""},{""Key"":""DP1"",""Type"":""Prefab""}]}");
        }

        internal static ScenarioSelectorData Case(int type) => Content.Case(
            @"{""id"":7,""name"":""Case 7"",""location_id"":1,""development_status_id"":1,""scenario_type_id"":1,""check_table_id"":1,""patient_id"":1,""sources"":[]}", "Ward", type);

        // The scenario view's instruments panel holds its buttons five levels down.
        internal static ScenarioUIView LayOutInstruments()
        {
            var view = Object.FindObjectOfType<ScenarioUIView>();
            var holder = view.transform;
            foreach (var level in new[] { "Panel_Instruments", "Frame", "Scroll", "Content", "Row" })
            {
                var child = new GameObject(level).transform;
                child.SetParent(holder);
                holder = child;
            }
            view.InstrumentsButtons.ForEach(b => b.transform.SetParent(holder));
            return view;
        }

        // Yes to the offer to finish: the debriefing opens with the case's report.
        internal static (Core.Debriefing.DebriefingController, string) ConfirmFinish(DesktopStart start, Core.Warning.WarningView warning, LogRecorder log)
        {
            Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf), log.ToString());
            PlayerLoop.Click(warning.warningButton1.btn);
            var debriefing = Object.FindObjectOfType<Core.Debriefing.DebriefingController>();
            Assert.True(PlayerLoop.RunUntil(() => debriefing.isInit), log.ToString());
            return (debriefing, Content.Field<string>(start.Container.Resolve<Core.ReportViewer.ReportController>(), "_promptReportData"));
        }

        // The report's resources hold the score bars, none to five stars.
        internal static void AddScoreBars(DesktopStart start) =>
            start.Container.Resolve<Core.ReportViewer.ReportController>().reportUiResources.bars
                .AddRange(Enumerable.Range(0, 6).Select(_ => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)));

        private static PanelButton[] Shown(DiagnosticController controller) =>
            controller.GetPanelButtons_Left().GetComponentsInChildren<PanelButton>();

        // A user's click on a button of the scenario's panels (its Button).
        private static void Press(Component button) => PlayerLoop.Click(Content.Field<UnityEngine.UI.Button>(button, "_button"));

        // The location scene holds the patient's place and the box of gloves (asset 408).
        private static void Ward()
        {
            new GameObject("VA304");
            new GameObject("408").AddComponent<Core.Assets.Asset>();
        }

        // Case 0 launched from the scenario selector in exam mode, the player's hands with their gloves'
        // two materials and the Livepalp prefab with its visualizer; no speech recognition model is
        // served, and the trainee goes on without it.
        private static (DiagnosticController controller, Core.Warning.WarningView warning) LaunchInWard(DesktopStart start, LogRecorder log)
        {
            var hands = Object.FindObjectOfType<Platform.PlayerManager.Peripheral.Controller.PlayerControllerViewPeripheral>();
            Content.Field<List<Material>>(hands, "glovesMaterials").AddRange(new[] { new Material(), new Material() });
            var livePalp = start.Container.Resolve<Core.Livepalp.LivePalpController>();
            livePalp.SetVisualizer(livePalp.gameObject.AddComponent<Core.Livepalp.LivePalpDecalVisualizer>());
            var selector = start.Container.Resolve<IScenarioSelectorController>();
            selector.SelectedScenario = Case(0);
            selector.PrepareAndLaunchCase(CaseMode.Exam);
            var controller = Object.FindObjectOfType<DiagnosticController>();
            var warning = Object.FindObjectOfType<Core.Warning.WarningView>();
            Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf), log.ToString());
            PlayerLoop.Click(warning.warningButton2.btn);
            Assert.True(PlayerLoop.RunUntil(() => controller.IsLaunched), log.ToString());
            return (controller, warning);
        }

        // A case of the asepsis section (wash hands, then gloves): the gloves put on first are out of
        // order (wrong), the hands washed then are right; the finished case's report scores both.
        [Fact]
        public void ACaseLaunchesFromItsCheckTableAndItsReportScoresARightAndAWrongAction()
        {
            using var log = new LogRecorder();
            using var start = new DesktopStart(withBackend: true, scene: Ward, prepare: data => PrepareCase(data,
                @"[{""name"":""Asepsis"",""level"":0},{""name"":""Wash hands"",""level"":1,""grade"":100,""action_triggers"":[""HandsWashing""]},
                   {""name"":""Gloves"",""level"":1,""grade"":100,""action_triggers"":[""PutOnGloves""]}]"));
            var view = LayOutInstruments();
            AddScoreBars(start);
            var (controller, warning) = LaunchInWard(start, log);
            var contactPoints = controller.contactPointManager.gameObject;

            var asepsis = view.ScenarioStepButtons.First(b => b.GetStageType() == ScenarioStep.Asepsis);
            Press(asepsis.Button);
            Press(Shown(controller)[1]);
            Assert.True(PlayerLoop.RunUntil(() => controller.checkTableController.CompletedTriggerIDs.Contains("PutOnGloves")), log.ToString());
            Press(asepsis.Button);
            Press(Shown(controller)[0]);
            Assert.True(PlayerLoop.RunUntil(() => controller.checkTableController.CompletedTriggerIDs.Contains("HandsWashing")), log.ToString());

            Press(view.btn_FinishScenario);
            var (debriefing, report) = ConfirmFinish(start, warning, log);
            // One of the section's two actions is right: the section and the case score half.
            Assert.Contains("## 1. Asepsis (50%)", report);
            Assert.Contains("1.1. Wash hands", report);
            Assert.Contains("1.2. Gloves", report);
            Assert.Equal(50, debriefing.Score);
            // The finished case leaves no contact points in the scene.
            Assert.True(PlayerLoop.RunUntil(() => contactPoints == null), log.ToString());
        }

        // A case whose abdomen palpation holds two findings: the case launches, and the palpation
        // window lists both of them as answers of one group, none chosen yet.
        [Fact]
        public void ThePalpationWindowListsEachFindingOfTheCase()
        {
            using var log = new LogRecorder();
            using var start = new DesktopStart(withBackend: true, scene: Ward, prepare: data =>
            {
                PrepareCase(data, @"[{""name"":""Asepsis"",""level"":0},{""name"":""Wash hands"",""level"":1,""grade"":100,""action_triggers"":[""HandsWashing""]}]");
                Content.AddBook(data, "CheckupsV2", "Test/Palpation.json", @"{""Items"":[{""id"":5787,""name"":""Palpation""},{""id"":6067,""name"":""Percussion""},
                    {""id"":7765,""name"":""Defaults""},{""id"":11497,""parent_id"":5787,""name"":""Abdomen""},
                    {""id"":20001,""parent_id"":11497,""name"":""Soft""},{""id"":20002,""parent_id"":11497,""name"":""Tender""}]}");
                Content.Store(data, "Test/Runtime/000000000007.json", @"{""checkups"":[{""id"":5787},{""id"":11497},{""id"":20001},{""id"":20002}]}");
            });
            var view = LayOutInstruments();
            LaunchInWard(start, log);

            var root = Content.Field<GameObject>(view.dataWindowUniversal_Right, "_root").transform;
            var answers = root.GetComponentsInChildren<Core.Diagnostic.ScenarioUI.Components.General.CheckBoxBigButton>(true);
            Assert.Equal(new[] { "Soft", "Tender" }, answers.Select(b => b.GetText()).OrderBy(t => t));
            Assert.DoesNotContain(answers, b => b.IsMarked);
        }

        // Cancelling the loading while it asks about the missing speech model ends the launch.
        [Fact]
        public void CancellingTheLoadAtTheLanguagePackPromptEndsTheLaunch()
        {
            using var log = new LogRecorder();
            using var start = new DesktopStart(withBackend: true, scene: () => new GameObject("VA304"), prepare: data => PrepareCase(data,
                @"[{""name"":""Asepsis"",""level"":0},{""name"":""Wash hands"",""level"":1,""grade"":100,""action_triggers"":[""HandsWashing""]}]"));
            var selector = start.Container.Resolve<IScenarioSelectorController>();
            selector.SelectedScenario = Case(0);
            selector.PrepareAndLaunchCase(CaseMode.Exam);
            var controller = Object.FindObjectOfType<DiagnosticController>();
            var warning = Object.FindObjectOfType<Core.Warning.WarningView>();
            Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf), log.ToString());

            var loading = Object.FindObjectOfType<CoreNonVr.Loading.LoadingController>();
            PlayerLoop.Click(Content.Field<UnityEngine.UI.Button>(loading, "cancelButton"));

            Assert.True(PlayerLoop.RunUntil(() => !controller.IsLoading), log.ToString());
            Assert.False(controller.IsLaunched);
        }

        // Physical-exam findings name their children (or else their details) with vital-sign tags
        // and age-period marks removed; other findings keep their name as it is.
        [Fact]
        public void ReportNameOfAFindingFollowsItsExamination()
        {
            var withChildren = Content.CheckUp(501, "Abdomen");
            withChildren.AddChild(Content.CheckUp(502, "Liver #AB"));
            withChildren.AddChild(Content.CheckUp(503, "Spleen"));
            withChildren.SetRootAndLevelRecursive(Config.PalpationParentId);
            var withDetails = Content.CheckUp(504, "Pulse", "<pulse translate=\"no\">88 #A");
            withDetails.SetRootAndLevelRecursive(Config.AuscultationParentId);
            var history = Content.CheckUp(505, "Pain #A", "since morning");
            history.SetRootAndLevelRecursive("2732");

            Assert.Equal("Abdomen: Liver , Spleen", new Trigger(withChildren).GetReportActionName(AgePeriods));
            Assert.Equal("Pulse: 88 ", new Trigger(withDetails).GetReportActionName(AgePeriods));
            Assert.Equal("Pain #A", new Trigger(history).GetReportActionName(AgePeriods));
            Assert.Equal("", new Trigger("7").GetReportActionName(AgePeriods));
        }

        // Each row carries its status; the out-of-order note goes to done rows performed late and
        // to every checklist item, never to a wrong or missed one.
        [Fact]
        public void PromptReportRowsCarryStatusAndOutOfOrderNote()
        {
            TextData.Set(new Dictionary<string, string>
            {
                ["132"] = "out of order", ["477"] = "done", ["525"] = "not done", ["509"] = "incorrect",
            });
            try
            {
                var header = new PromptReportDataHeader("Exam", 40);
                header.AddRow("Pulse", true, IconType.DoneIcon);
                header.AddRow("Pressure", true, IconType.WrongIcon);
                header.AddRow("Weight", true, IconType.NotDoneIcon);
                header.AddRow("Hands", false, IconType.ChecklistItem);
                header.UpdateGrade(75);

                Assert.Equal(
                    "Exam (75%)\nPulse (done) (out of order)\nPressure (incorrect)\nWeight (not done)\nHands (done) (out of order)\n",
                    header.ToString());
            }
            finally
            {
                TextData.Reset();
            }
        }
    }
}
