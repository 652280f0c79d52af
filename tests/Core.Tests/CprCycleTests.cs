using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Bluetooth.CodeBase.BleModules;
using Core.Bluetooth.CodeBase.BleModules.BluetoothCommands;
using Core.Bluetooth.CodeBase.BleModules.BluetoothCommands.Controllers;
using Core.Bluetooth.CodeBase.Managers;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Breath.Inhalation;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Compression;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Cycle;
using Core.Debriefing;
using Core.ScenarioSelector;
using Core.Selector;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // A CPR cycle from the manikin, judged against the manikin settings' built-in norms (30
    // compressions of 5..6 cm at 100..120/min with full recoil, 2 breaths of 500..600 ml lasting
    // 0.5..1.5 s); the report fills the compressions and breaths never made as missed.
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
            // compressions and breaths, two good cycles.
            var manikin = (MockBluetoothController)start.Container.Resolve<IBluetoothCommandsController>();
            var shown = -1;
            start.Container.Resolve<IBleController>().OnMonitorDataChanged += data => shown = data.CycleIndex;
            for (var cycle = 0; cycle < 2; cycle++)
            {
                Assert.True(PlayerLoop.RunUntil(() => shown == cycle), log.ToString());
                for (var i = 0; i < 30; i++) manikin.Simulate("C:5.5;110;0");
                manikin.Simulate("B:550;1.0");
                manikin.Simulate("B:550;1.0");
            }

            var debriefing = start.Container.Resolve<DebriefingController>();
            Assert.True(PlayerLoop.RunUntil(() => debriefing.isInit), log.ToString());
            // Each cycle's 30 compressions and 2 breaths are good (the step itself has no answer): 64 of 65,
            // and the saved report shows each cycle with its picture.
            Assert.Equal(98, debriefing.Score);
            var report = File.ReadAllText(debriefing.ReportPath + ".html");
            Assert.Equal(2, report.Split("<img src=\"data:image/png;base64,").Length - 1);
        }

        [Fact]
        public void CycleIsJudgedOnWhatWasDoneAndFilledWithWhatWasMissed()
        {
            var settings = new SettingsManager(null);
            var config = settings.ConfigManager;
            var cycle = settings.CycleManager.CreateCycle();

            cycle.AddCompression(new CompressionModel(5.5f, 0, 0, config));
            cycle.AddCompression(new CompressionModel(4f, 110, 0, config));
            cycle.AddCompression(new CompressionModel(5.2f, 130, 0.5f, config));
            cycle.AddBreath(new InhalationModel(550, 2f, config));

            var depth = settings.CycleManager.CalculateCycleResults(CycleResultType.CompressionDepth, cycle);
            var rate = settings.CycleManager.CalculateCycleResults(CycleResultType.CompressionFrequency, cycle);
            var recoil = settings.CycleManager.CalculateCycleResults(CycleResultType.CompressionDecompression, cycle);
            var volume = settings.CycleManager.CalculateCycleResults(CycleResultType.VentilationVolume, cycle);
            var duration = settings.CycleManager.CalculateCycleResults(CycleResultType.VentilationDuration, cycle);
            Assert.Equal((2, 3), (depth.CorrectCount, depth.TotalCount));
            Assert.Equal((1, 2), (rate.CorrectCount, rate.TotalCount));
            Assert.Equal((2, 3), (recoil.CorrectCount, recoil.TotalCount));
            Assert.Equal((1, 1), (volume.CorrectCount, volume.TotalCount));
            Assert.Equal((0, 1), (duration.CorrectCount, duration.TotalCount));
            Assert.False(cycle.IsCompressionsDone);

            cycle.FillCycleIfNeeded();

            Assert.Equal(30, cycle.FullCompressionModels.Count);
            Assert.Equal(27, cycle.FullCompressionModels.Values.Count(c => c.Compression.IsEmpty && !c.Compression.IsCorrect));
            Assert.True(cycle.FullBreatheModels[2].Inhalation.IsEmpty);
            Assert.Equal(1, cycle.FullCompressionModels.Values.Count(c => c.Compression.IsCorrect));
            Assert.Equal(3, settings.CycleManager.CalculateCycleResults(CycleResultType.CompressionDepth, cycle).TotalCount);
        }
    }
}
