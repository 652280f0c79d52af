using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Core.Books;
using Core.Common;
using Core.Debriefing;
using Core.ScenarioSelector;
using Core.UI;
using CoreNonVr.CorrectnessIndicator;
using Modules.Type3;
using Modules.Type3.Estimate;
using Modules.Type3.View;
using Modules.Type3.ModeProcessors;
using Newtonsoft.Json;
using Platform.Type3;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Core.Tests
{
    // A Type 3 case launched from the selector, and the estimator over a check table as the books hold
    // it: rows without triggers head groups, "prep:inject" puts the preparation group before the
    // injection group. In the desktop start, a case of the test's book takes the mouse at its scene point.
    [Collection(PlayerLoop.Name)]
    public class Type3Tests
    {
        private const string TableJson = @"[
            {""name"":""Preparation"",""order_rules"":[""prep:inject""]},
            {""name"":""Wash hands"",""triggers"":[""1""],""grade"":""1"",""order_rules"":[""0""]},
            {""name"":""Choose drug"",""triggers"":[""2""],""grade"":""1"",""order_rules"":[""1""],""critical_conditions"":""select,drug,adrenaline""},
            {""name"":""Injection"",""order_rules"":[""inject""]},
            {""name"":""Inject"",""triggers"":[""3""],""grade"":""1""}]";

        private readonly Dictionary<string, string> _states = new();

        // The controller as InitController leaves it for the estimator, in exam mode (its scene
        // object stays inactive, so nothing of the scene is started).
        private Estimator NewEstimator()
        {
            var go = new GameObject("Type3");
            go.SetActive(false);
            var controller = go.AddComponent<Type3ControllerPeripheral>();
            controller.modeProcessor = ModeProcessor.Create(CaseMode.Exam, controller, null);
            typeof(Type3Controller).GetField("_texts", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(controller, new Dictionary<string, string> { { "adrenaline", "Adrenaline" }, { "atropine", "Atropine" } });
            var estimator = new Estimator(JsonConvert.DeserializeObject<List<CheckTableItem>>(TableJson), _states, controller);
            estimator.UpdateCurrentActions();
            return estimator;
        }

        private static string[] Names(IEnumerable<Action> actions) => actions.Select(a => a.Name).ToArray();

        // A case of scenario type 3 (30) whose status process (the pulse, 7774) goes from "start" to "sick"
        // at once and to "ok", which ends the case, once adrenaline is given; its steps are the hands
        // washed at the sink, then the drug chosen at the tray.
        private static void PrepareCase(string data) => PrepareCase(data, SickToOk, "select,drug,adrenaline");

        private const string SickToOk =
            @"{""id_scenario"":""30"",""id_values"":[""7774""],""from"":""sick"",""to"":""ok"",""type"":""stop"",""conditions"":[""<drug,adrenaline>""]}";

        // The same case with other transitions after "start" to "sick" (a status "better" also
        // stands), washing the hands setting the state "hands" to "washed", and other critical
        // conditions of the drug's step.
        private static void PrepareCase(string data, string transitions, string critical)
        {
            Content.AddBook(data, "Type3Data", "Test/Type3Data.json", @"{
                ""initial"":[{""id_scenario"":""30"",""states"":[""<patient,sick>""],""statuses"":[""<start,1>"",""<sick,2>"",""<ok,3>"",""<better,4>""],
                    ""messages"":[],""speakers"":[],""functions"":[]}],
                ""statusTransitions"":[{""id_scenario"":""30"",""id_values"":[""7774""],""from"":""start"",""to"":""sick"",""type"":""stop""},
                    " + transitions + @"],
                ""texts"":[{""id_scenario"":""30"",""id"":""q"",""value"":""Which drug?""},{""id_scenario"":""30"",""id"":""adrenaline"",""value"":""Adrenaline""},
                    {""id_scenario"":""30"",""id"":""atropine"",""value"":""Atropine""}],
                ""freeActions"":[{""id_scenario"":""30"",""id_action"":""1"",""name_action"":""Wash hands"",""point_menu"":""Sink"",""condition_states"":[],
                     ""states_immediate_effect"":[""<hands,washed>""]},
                    {""id_scenario"":""30"",""id_action"":""2"",""name_action"":""Choose drug"",""point_menu"":""Tray"",""condition_states"":[],
                     ""functions"":[""select,1,,,2,q,drug,adrenaline,atropine""]}],
                ""checkTable"":[{""id_scenario"":""30"",""name"":""Treatment"",""order_rules"":[""treat""]},
                    {""id_scenario"":""30"",""name"":""Wash hands"",""triggers"":[""1""],""grade"":""1"",""order_rules"":[""0""],""associated_free_actions_ids"":[""1""]},
                    {""id_scenario"":""30"",""name"":""Give adrenaline"",""triggers"":[""<drug,>""],""grade"":""1"",""order_rules"":[""1""],
                     ""associated_free_actions_ids"":[""2""],""critical_conditions"":""" + critical + @"""}]}");
            Content.AddBook(data, "CheckupsV2", "Test/Checkups.json",
                @"{""Items"":[{""id"":7774,""name"":""Pulse""},{""id"":90001,""name"":""120""},{""id"":90002,""name"":""140""},{""id"":90003,""name"":""80""},{""id"":90004,""name"":""100""}]}");
            for (var status = 1; status <= 4; status++)
                Content.Store(data, $"CallarixBooks/statuses/00000000000{status}.json",
                    $@"{{""case"":{{""checkUps"":[{{""id"":""7774"",""children"":[{{""id"":""9000{status}"",""children"":[]}}]}}]}}}}");
            Content.Store(data, "2025/Bundles/StandaloneLinux/catalog_bundles.json",
                @"{""Entries"":[{""Key"":""vl66"",""Type"":""Scene""},{""Key"":""Ward"",""Type"":""Scene""},{""Key"":""DM1"",""Type"":""Prefab""}]}");
        }

        // The location holds the player's animator, and the sink and the tray in front of the player.
        private static void Ward()
        {
            new GameObject("PlayerAnimator");
            new GameObject("Sink").transform.position = new Vector3(0, 0, 2);
            new GameObject("Tray").transform.position = new Vector3(0.5f, 0, 2);
        }

        // The case launched from the selector in self-check mode, once it runs.
        private static Type3ControllerPeripheral Launch(DesktopStart start, LogRecorder log)
        {
            var selector = start.Container.Resolve<IScenarioSelectorController>();
            selector.SelectedScenario = Content.Case(
                @"{""id"":30,""name"":""Shock"",""location_id"":1,""development_status_id"":1,""scenario_type_id"":1,""dm_patient_id"":""DM1"",""sources"":[]}", "Ward", 3);
            selector.PrepareAndLaunchCase(CaseMode.Selfcheck);
            var controller = Object.FindObjectOfType<Type3ControllerPeripheral>();
            Assert.True(PlayerLoop.RunUntil(() => controller.IsRunning() && !controller.IsLoading), log.ToString());
            return controller;
        }

        // The case launched from the selector in self-check mode, its hands washed at the sink and
        // adrenaline chosen at the tray; true once the finished case opens its debriefing.
        private static bool WashAndGiveAdrenaline(DesktopStart start, LogRecorder log)
        {
            var controller = Launch(start, log);
            Click("Sink");
            Assert.True(PlayerLoop.RunUntil(() => controller.Estimator.ActionsHistory.Any()), log.ToString());
            Click("Tray");
            Choose(controller.GetComponent<Type3View>(), "Adrenaline");
            return PlayerLoop.RunUntil(() => start.Container.Resolve<DebriefingController>().IsVisible);
        }

        // The pulse goes from "sick" to "better" once the hands are washed, and from "better" to "ok"
        // once adrenaline is given: each transition leaves its own status, so the case finishes.
        [Fact]
        public void EachStatusTransitionLeavesItsOwnStatus()
        {
            using var log = new LogRecorder();
            using var start = new DesktopStart(withBackend: true, scene: Ward, prepare: data => PrepareCase(data,
                @"{""id_scenario"":""30"",""id_values"":[""7774""],""from"":""sick"",""to"":""better"",""type"":""stop"",""conditions"":[""<hands,washed>""]},
                  {""id_scenario"":""30"",""id_values"":[""7774""],""from"":""better"",""to"":""ok"",""type"":""stop"",""conditions"":[""<drug,adrenaline>""]}",
                "select,drug,adrenaline"));
            Assert.True(WashAndGiveAdrenaline(start, log), log.ToString());
        }

        // Giving the drug is a critical mistake only while the patient is allergic ("allergy" is
        // "yes"); with no allergy state adrenaline is taken, and the case finishes with full marks.
        [Fact]
        public void AStepWhoseCriticalStatesAreAbsentIsNoMistake()
        {
            using var log = new LogRecorder();
            using var start = new DesktopStart(withBackend: true, scene: Ward, prepare: data => PrepareCase(data, SickToOk, "state,allergy,yes"));
            Assert.True(WashAndGiveAdrenaline(start, log), log.ToString());
            Assert.Equal(100, start.Container.Resolve<DebriefingController>().Score);
        }

        // Clicks a scene object with the mouse: its one action runs at once.
        private static void Click(string point) => PlayerLoop.ClickAt(GameObject.Find(point).transform.position);

        // Clicks the shown menu's button of that name.
        private static void Choose(Type3View view, string option)
        {
            TextButton Shown() => view.root.GetComponentsInChildren<TextButton>().SingleOrDefault(b => b.tmp.text == option);
            Assert.True(PlayerLoop.RunUntil(() => Shown() != null));
            PlayerLoop.Click(Shown().btn);
        }

        // Launched from the selector in self-check mode: the hands washed, atropine chosen is marked
        // wrong and refused, adrenaline brings the status to "ok", which finishes the case while the
        // launch's fade is still going out (a quick user on a 240 Hz display); the debriefing opens and
        // the saved report keeps the wrong answer.
        [Fact]
        public void ACaseLaunchedTakesItsStepsAndItsStatusFinishesItWithAReport()
        {
            using var log = new LogRecorder();
            using var start = new DesktopStart(withBackend: true, prepare: PrepareCase, scene: Ward);
            PlayerLoopRunner.FrameDuration = 1f / 240;
            DiagnosticTests.AddScoreBars(start);
            try
            {
                var controller = Launch(start, log);
                var view = controller.GetComponent<Type3View>();
                Click("Sink");
                Assert.True(PlayerLoop.RunUntil(() => controller.Estimator.ActionsHistory.Any()), log.ToString());
                Click("Tray");
                Choose(view, "Atropine");
                var indicator = Content.Field<Image>(Object.FindObjectOfType<CorrectnessIndicatorController>(), "image");
                Assert.True(PlayerLoop.RunUntil(() => indicator.gameObject.activeSelf && indicator.color.r == 1 && indicator.color.g == 0), log.ToString());
                Click("Tray");
                Choose(view, "Adrenaline");

                var debriefing = start.Container.Resolve<DebriefingController>();
                // The finished case opens its debriefing with the saved report.
                Assert.True(PlayerLoop.RunUntil(() => debriefing.IsVisible), log.ToString());
                var report = File.ReadAllText(debriefing.ReportPath + ".html");
                Assert.Contains("Adrenaline | <color=#FF0000>Atropine</color>", report);
            }
            finally
            {
                PlayerLoopRunner.FrameDuration = 1f / 60;
            }
        }

        [Fact]
        public void StepsFollowTheTreeAndTheOrderInsideAGroup()
        {
            var estimator = NewEstimator();
            Assert.Equal(new[] { "Wash hands" }, Names(estimator.CurrentRequiredActions));

            estimator.TryPerformActionById(3);
            estimator.TryPerformActionById(1);
            Assert.Equal(new[] { "Choose drug" }, Names(estimator.CurrentRequiredActions));
            // A wrong selection is taken, yet keeps its step required until it is right.
            _states["drug"] = "atropine";
            estimator.TryPerformActionById(2);
            Assert.Equal(new[] { "Choose drug" }, Names(estimator.CurrentRequiredActions));
            _states["drug"] = "adrenaline";
            estimator.TryPerformActionById(2);

            var byName = estimator.Groups.SelectMany(g => g.AllActions).ToDictionary(a => a.Name);
            Assert.False(byName["Inject"].PerformedInOrder);
            Assert.True(byName["Wash hands"].PerformedInOrder);
            Assert.True(byName["Choose drug"].PerformedInOrder);
            Assert.Empty(estimator.CurrentRequiredActions);
            Assert.Equal(new[] { "Inject", "Wash hands", "Choose drug", "Choose drug" }, Names(estimator.ActionsHistory));
        }
    }
}
