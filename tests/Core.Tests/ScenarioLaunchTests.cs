using System.Collections.Generic;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Physiology;
using Core.ScenarioSelector;
using Newtonsoft.Json;
using Platform.Type3;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // A case chosen in the desktop start's scenario selector goes to the controller of its scenario type.
    [Collection(PlayerLoop.Name)]
    public class ScenarioLaunchTests
    {
        private static ScenarioSelectorData Case(int id, int type) => ScenarioSelectorData.From(
            JsonConvert.DeserializeObject<ScenarioSelectorDataRaw>($@"{{""id"":{id},""name"":""Case {id}"",""location_id"":1,""development_status_id"":1,""scenario_type_id"":1,""sources"":[]}}"),
            JsonConvert.DeserializeObject<List<DevelopmentStatus>>(@"[{""id"":1,""status"":1}]"),
            JsonConvert.DeserializeObject<List<Location>>(@"[{""id"":1,""location"":""Ward""}]"),
            new List<ScenarioType> { new ScenarioType { Id = 1, Type = type } }, new List<ScenarioFilter>());

        [Fact]
        public void ATypeThreeAndATypeSixCaseEachFindTheirControllerAndLaunch()
        {
            var log = new List<string>();
            void Record(string message, string stackTrace, LogType type) => log.Add(message);
            Application.logMessageReceived += Record;
            try
            {
                using var start = new DesktopStart();
                var selector = start.Container.Resolve<IScenarioSelectorController>();

                selector.SelectedScenario = Case(31, 3);
                selector.PrepareAndLaunchCase(CaseMode.Exam);
                Assert.True(PlayerLoop.RunUntil(() => log.Contains("[Launcher] Started Type3 scenario -> ID: 31 Name: Case 31.")));
                Assert.IsType<Type3ControllerPeripheral>(selector.CurrentScenarioController);

                selector.SelectedScenario = Case(61, 6);
                selector.PrepareAndLaunchCase(CaseMode.Exam);
                Assert.True(PlayerLoop.RunUntil(() => log.Contains("[Launcher] Started Physiology scenario -> ID: 61 Name: Case 61.")));
                Assert.IsType<PhysiologyController>(selector.CurrentScenarioController);
            }
            finally
            {
                Application.logMessageReceived -= Record;
            }
        }
    }
}
