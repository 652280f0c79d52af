using System.Linq;
using Core.Bluetooth.CodeBase.Managers;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Breath.Inhalation;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Compression;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Cycle;
using Xunit;

namespace Core.Tests
{
    // A CPR cycle from the manikin, judged against the manikin settings' built-in norms (30
    // compressions of 5..6 cm at 100..120/min with full recoil, 2 breaths of 500..600 ml lasting
    // 0.5..1.5 s); the report fills the compressions and breaths never made as missed.
    public class CprCycleTests
    {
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
