using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.Books;
using Core.Common;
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
    // groups, "prep:inject" puts the preparation group before the injection group.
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
    }
}
