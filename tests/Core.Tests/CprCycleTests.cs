using System.Collections.Generic;
using System.IO;
using Core.Bluetooth.CodeBase.BleModules;
using Core.Bluetooth.CodeBase.BleModules.BluetoothCommands;
using Core.Bluetooth.CodeBase.BleModules.BluetoothCommands.Controllers;
using Core.Bluetooth.CodeBase.Models.Report.Visualizers;
using Core.Debriefing;
using Core.ScenarioSelector;
using Core.Selector;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // A CPR cycle from the manikin, judged against the manikin settings' built-in norms (30
    // compressions of 5..6 cm at 100..120/min with full recoil, 2 breaths of 500..600 ml lasting
    // 0.5..1.5 s).
    // A manikin case from the selector: the manikin connects, the trainee's two cycles come from it and
    // the finished case's report shows them.
    [Collection(PlayerLoop.Name)]
    public class CprCycleTests
    {
        // The test's book: a manipulation case (type 1) that may (1) or must (2) use the manikin, its one step
        // two CPR cycles.
        private static Dictionary<string, string> Book(int mannequin) => new()
        {
            ["ScenarioSelector"] = @"{""Items"":[{""id"":11,""name"":""CPR"",""location_id"":1,""development_status_id"":1,
                ""scenario_type_id"":1,""is_can_use_mannequin"":" + mannequin + @",""dm_patient_id"":""DM1"",""sources"":[]}]}",
            ["ScenarioType"] = @"{""Items"":[{""id"":1,""scenario_type"":1}]}",
            ["DevelopmentStatus"] = @"{""Items"":[{""id"":1,""status"":1}]}",
            ["Location"] = @"{""Items"":[{""id"":1,""location"":""Ward""}]}",
            ["ManipulationRuntime/000000000011/en.json"] = @"{""Items"":[{""heading"":""Resuscitate"",""mannequin_parameters"":""2""}]}",
        };

        // A case that may use the manikin uses it when the trainee ticks the toggle; one that must, always.
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void AManikinCaseTakesTwoPushedCyclesIntoItsReport(int mannequin)
        {
            using var log = new LogRecorder();
            using var book = new LicensedBook(@"[{""name"":""Test pack"",""scenarios_ids"":[""11""],""mannequin"":""1""}]", Book(mannequin));
            using var start = new DesktopStart(withBackend: true, prepare: data =>
            {
                book.Prepare(data);
                Content.Store(data, "2025/Bundles/StandaloneLinux/catalog_bundles.json",
                    @"{""Entries"":[{""Key"":""vl66"",""Type"":""Scene""},{""Key"":""Ward"",""Type"":""Scene""},{""Key"":""DM1"",""Type"":""Prefab""}]}");
            });
            var view = Object.FindObjectOfType<ScenarioSelectorView>();
            Assert.True(PlayerLoop.RunUntil(() => Object.FindObjectOfType<ScenarioPreview>() != null), log.ToString());
            PlayerLoop.Click(Object.FindObjectOfType<ScenarioPreview>().button);
            if (mannequin == 1)
            {
                Assert.True(view.useMannequinToggle.gameObject.activeSelf);
                PlayerLoop.Click(view.useMannequinToggle);
            }
            PlayerLoop.Click(view.launchButton[1]);

            // The manikin is the device's part: once the monitor shows a cycle, it sends the cycle's
            // compressions (the first with no rate yet) and breaths, each cycle with one compression too
            // shallow, one too fast, one not released, and one breath too long.
            var manikin = (MockBluetoothController)start.Container.Resolve<IBluetoothCommandsController>();
            var shown = -1;
            start.Container.Resolve<IBleController>().OnMonitorDataChanged += data => shown = data.CycleIndex;
            for (var cycle = 0; cycle < 2; cycle++)
            {
                Assert.True(PlayerLoop.RunUntil(() => shown == cycle), log.ToString());
                manikin.Simulate("C:5.5;0;0");
                for (var i = 0; i < 26; i++) manikin.Simulate("C:5.5;110;0");
                foreach (var push in new[] { "C:4;110;0", "C:5.5;130;0", "C:5.5;110;0.5", "B:550;1.0", "B:550;2.0" })
                    manikin.Simulate(push);
            }

            var debriefing = start.Container.Resolve<DebriefingController>();
            Assert.True(PlayerLoop.RunUntil(() => debriefing.isInit), log.ToString());
            // Of each cycle's 30 compressions and 2 breaths 28 are good (the step itself has no answer): 56 of 65;
            // the report screen shows each cycle's share in the norm per measure, the saved report its picture.
            Assert.Equal(86, debriefing.Score);
            var cycles = Object.FindObjectsOfType<BraydenCycleVisualizer>();
            Assert.Equal(2, cycles.Length);
            Assert.All(cycles, c => Assert.Matches(@"(?s)depth: 29/30 .*rate: 28/29 .*recoil: 29/30 .*volume: 2/2 .*duration: 1/2 ",
                Content.Field<TMPro.TMP_Text>(c, "resultsText").text));
            var report = File.ReadAllText(debriefing.ReportPath + ".html");
            Assert.Equal(2, report.Split("<img src=\"data:image/png;base64,").Length - 1);
        }
    }
}
