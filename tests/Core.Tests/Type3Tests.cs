using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.Books;
using Core.Common;
using Core.ScenarioSelector;
using Modules.Type3;
using Modules.Type3.Estimate;
using Modules.Type3.Estimate.CriticalMistakeHandlers;
using Modules.Type3.ModeProcessors;
using Newtonsoft.Json;
using Platform.Type3;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The Type 3 estimator over a check table as the books hold it: rows without triggers head
    // groups, "prep:inject" puts the preparation group before the injection group. In the desktop
    // start, a case of the test's book takes the mouse at its scene point.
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

        [Fact]
        public void StepsFollowTheTreeAndTheOrderInsideAGroup()
        {
            var estimator = NewEstimator();
            _states["drug"] = "adrenaline";
            Assert.Equal(new[] { "Wash hands" }, Names(estimator.CurrentRequiredActions));

            estimator.TryPerformActionById(3);
            estimator.TryPerformActionById(1);
            Assert.Equal(new[] { "Choose drug" }, Names(estimator.CurrentRequiredActions));
            estimator.TryPerformActionById(2);

            var byName = estimator.Groups.SelectMany(g => g.AllActions).ToDictionary(a => a.Name);
            Assert.False(byName["Inject"].PerformedInOrder);
            Assert.True(byName["Wash hands"].PerformedInOrder);
            Assert.True(byName["Choose drug"].PerformedInOrder);
            Assert.Empty(estimator.CurrentRequiredActions);
            Assert.Equal(new[] { "Inject", "Wash hands", "Choose drug" }, Names(estimator.ActionsHistory));
        }

        // A wrong selection keeps the step open until it is done right, and the report keeps the
        // first wrong answer.
        [Fact]
        public void WrongSelectionKeepsTheStepRequiredUntilItIsRight()
        {
            var estimator = NewEstimator();
            estimator.TryPerformActionById(1);
            var choose = estimator.CurrentRequiredActions.Single();

            _states["drug"] = "atropine";
            estimator.TryPerformActionById(2);
            Assert.True(choose.Incomplete);
            Assert.Same(choose, estimator.CurrentRequiredActions.Single());

            _states["drug"] = "adrenaline";
            estimator.TryPerformActionById(2);
            Assert.False(choose.Incomplete);
            Assert.Equal(new[] { "Inject" }, Names(estimator.CurrentRequiredActions));
            var handler = Assert.IsType<CriticalMistakeHandlerSelect>(choose.MistakeHandler);
            Assert.True(handler.MistakeWasMade);
            Assert.Contains("Atropine", handler.GetDebriefindComplement());
        }

        // The test's book: case 31, whose patient stays ill and whose one step, washing the dirty hands,
        // is done at the sink.
        private const string Book = @"{""freeActions"":[{""id_scenario"":""31"",""id_action"":""1"",""name_action"":""Wash hands"",""point_menu"":""Sink"",""attributes"":[],
            ""condition_states"":[],""states_immediate_effect"":[],""states_post_effect"":[],""functions"":[],""post_functions"":[],""trigger_names"":[]}],
            ""initial"":[{""id_scenario"":""31"",""states"":[""hands,dirty""],""statuses"":[],""messages"":[],""speakers"":[],""functions"":[]}],
            ""statusTransitions"":[{""id_scenario"":""31"",""id_values"":[],""from"":""start"",""to"":""ill"",""type"":""stop""}],""texts"":[],
            ""checkTable"":[{""id_scenario"":""31"",""name"":""Hygiene"",""order_rules"":[""hygiene""]},{""id_scenario"":""31"",""name"":""Wash hands"",""triggers"":[""1""],""grade"":""1""}]}";

        private static void Prepare(string data)
        {
            Content.AddBook(data, "Type3Data", "Test/Type3/Type3_LangTag.json", Book);
            Content.Store(data, "2025/Bundles/StandaloneLinux/catalog_bundles.json", @"{""Entries"":[{""Key"":""vl66"",""Type"":""Scene""},{""Key"":""DM31"",""Type"":""Prefab""}]}");
        }

        // The location's player model and its sink, in front of the player.
        private static void Location()
        {
            new GameObject("PlayerAnimator");
            new GameObject("Sink").transform.position = new Vector3(0, 0, 2);
        }

        // Launched from the scenario selector, the sink pointed at with the mouse and clicked does the step.
        [Fact]
        public void ACaseTakesTheMouseClickAtItsScenePoint()
        {
            using var start = new DesktopStart(withBackend: true, prepare: Prepare, scene: Location);
            var controller = start.Container.Resolve<Type3ControllerPeripheral>();
            var selector = start.Container.Resolve<IScenarioSelectorController>();
            selector.SelectedScenario = Content.Case(
                @"{""id"":31,""name"":""Hygiene"",""dm_patient_id"":""DM31"",""location_id"":1,""development_status_id"":1,""scenario_type_id"":1,""sources"":[]}", "vl66", 3);
            selector.PrepareAndLaunchCase(CaseMode.Exam);
            Assert.True(PlayerLoop.RunUntil(() => controller.IsRunning() && !controller.IsLoading));
            var estimator = controller.Estimator;

            PlayerLoop.ClickAt(GameObject.Find("Sink").transform.position);
            Assert.True(PlayerLoop.RunUntil(() => estimator.ActionsHistory.Any()));
            Assert.Equal(new[] { "Wash hands" }, Names(estimator.ActionsHistory));
        }
    }
}
