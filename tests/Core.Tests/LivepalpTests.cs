using Core.Livepalp;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The palpation pad's heat map: the controller's mode picks how a cell's pressure excess is
    // coloured, and the cell map tells which organ zone a pad cell lies over.
    [Collection(PlayerLoop.Name)]
    public class LivepalpTests
    {
        private static readonly Color Resting = new Color(0f, 1f, 0f, 1f);

        private static Color Cell(LivePalpController controller, float peak, bool hasZone) =>
            controller.Processor.GetCellColor(0f, peak, false, false, controller.PainThreshold, 100f, Resting, LivePalpPalette.DarkBg, hasZone);

        // Learning colours only peaks from the pain threshold up, on the gradient from its start;
        // the exam shows nothing at all.
        [Fact]
        public void LearningHeatsPeaksFromThePainThresholdAndExamHidesEverything()
        {
            var controller = new GameObject("LivePalp").AddComponent<LivePalpController>();
            controller.SetMode(LivePalpController.Mode.Learning);

            Assert.Equal(Color.white, Cell(controller, controller.PainThreshold, true));
            Assert.Equal(Color.blue, Cell(controller, controller.PainThreshold + 40, false));
            Assert.Equal(Resting, Cell(controller, controller.PainThreshold - 1, true));
            Assert.Equal(LivePalpPalette.DarkBg, Cell(controller, controller.PainThreshold - 1, false));
            Assert.True(controller.Processor.ShouldShowCross(true, false));
            Assert.True(controller.Processor.SavesPeakExcess);

            controller.SetMode(LivePalpController.Mode.Exam);

            Assert.Equal(Color.clear, Cell(controller, controller.PainThreshold + 40, true));
            Assert.False(controller.Processor.ShouldShowCross(true, true));
            Assert.False(controller.Processor.SavesPeakExcess);
            Assert.False(controller.Processor.SavesPainFlash);
        }

        // A cell listed under two zones belongs to the first; cells off the pad have none.
        [Fact]
        public void SharedCellsBelongToTheFirstListedZone()
        {
            Assert.Equal("Gallbladder", LivePalpController.GetZone(41));
            Assert.Equal("UrinaryBladder", LivePalpController.GetZone(232));
            Assert.Equal("Liver", LivePalpController.GetZone(3));
            Assert.Null(LivePalpController.GetZone(0));
            Assert.Null(LivePalpController.GetZone(LivePalpController.GridCells));
            Assert.Null(LivePalpController.GetZone(-1));
        }
    }
}
